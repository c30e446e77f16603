namespace Singletons {
    internal sealed class ConnectionHolder {
        
        /// <summary>
        /// Single process-wide MySQL connection; it is null until some code assigns it.
        /// </summary>
        internal static MySql.Data.MySqlClient.MySqlConnection Connection;
    }
}
