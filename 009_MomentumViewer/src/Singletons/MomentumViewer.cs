/*
 * Two holder classes each keep one static field, shared across the assembly.
 */
using MySql.Data.MySqlClient;

namespace Singletons
{
    internal sealed class ValueHolder
    {
        /// <summary>
        /// Typed as object, so readers must cast it.
        /// </summary>
        internal static object Value;
    }

    internal sealed class TransactionHolder
    {
        /// <summary>
        /// Null until some code assigns a transaction.
        /// </summary>
        internal static MySqlTransaction Transaction;
    }
}
