// Part of the MySQL Entity Framework 6 provider stand-in: turns command trees into MySQL SQL.
// Each relational node becomes a SELECT; a node is folded into the SELECT of its input where SQL's
// clause order allows (WHERE before ORDER BY before LIMIT), and otherwise reads that SELECT as a
// derived table named by the node's binding variable. Constants other than numbers and booleans
// are sent as parameters.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Globalization;
using System.Linq;
using MySql.Data.MySqlClient;

namespace MySql.Data.EntityFramework
{
	class SqlGenerator
	{
		class Select
		{
			public string Columns, From, GroupBy, OrderBy, Limit, Offset;
			public bool Distinct;
			public readonly List<string> Where = new List<string>();
			// What a variable bound to this SELECT's row stands for: a table alias, or for a join
			// a map from each side's variable to its alias. Null once the row is a projection.
			public object Element;

			public bool Plain => Columns == null && GroupBy == null && OrderBy == null && Limit == null && Offset == null && !Distinct;

			public override string ToString()
			{
				string sql = "SELECT " + (Distinct ? "DISTINCT " : "") + (Columns ?? "*") + " FROM " + From;
				if (Where.Count > 0)
					sql += " WHERE " + string.Join(" AND ", Where);
				if (GroupBy != null)
					sql += " GROUP BY " + GroupBy;
				if (OrderBy != null)
					sql += " ORDER BY " + OrderBy;
				if (Limit != null || Offset != null)
					sql += " LIMIT " + (Limit ?? "18446744073709551615");
				if (Offset != null)
					sql += " OFFSET " + Offset;
				return sql;
			}
		}

		readonly MySqlCommand _Command;
		readonly Dictionary<string, object> _Variables = new Dictionary<string, object>();
		int _Aliases;

		public SqlGenerator(MySqlCommand command)
		{
			_Command = command;
		}

		public string Generate(DbCommandTree tree)
		{
			switch (tree)
			{
				case DbQueryCommandTree query:
					return Relational(query.Query).ToString();
				case DbInsertCommandTree insert:
				{
					string table = Bind(insert.Target);
					var sets = insert.SetClauses.Cast<DbSetClause>().ToList();
					string sql = "INSERT INTO " + Q(table) + " (" + string.Join(", ", sets.Select(s => Q(((DbPropertyExpression)s.Property).Property.Name)))
						+ ") VALUES (" + string.Join(", ", sets.Select(s => Scalar(s.Value))) + ")";
					if (insert.Returning == null)
						return sql;
					// The new row is read back by its key; a key that was not set is the identity.
					var keys = ((DbScanExpression)insert.Target.Expression).Target.ElementType.KeyMembers.Select(key =>
					{
						var set = sets.FirstOrDefault(s => ((DbPropertyExpression)s.Property).Property.Name == key.Name);
						return Q(table) + "." + Q(key.Name) + " = " + (set != null ? Scalar(set.Value) : "last_insert_id()");
					});
					return sql + "; SELECT " + Columns(insert.Returning) + " FROM " + Q(table) + " WHERE row_count() > 0 AND " + string.Join(" AND ", keys);
				}
				case DbUpdateCommandTree update:
				{
					string table = Bind(update.Target);
					string where = Scalar(update.Predicate);
					string sql = "UPDATE " + Q(table) + " SET " + string.Join(", ", update.SetClauses.Cast<DbSetClause>().Select(s => Scalar(s.Property) + " = " + Scalar(s.Value)))
						+ " WHERE " + where;
					if (update.Returning == null)
						return sql;
					return sql + "; SELECT " + Columns(update.Returning) + " FROM " + Q(table) + " WHERE row_count() > 0 AND " + where;
				}
				case DbDeleteCommandTree delete:
				{
					string table = Bind(delete.Target);
					return "DELETE FROM " + Q(table) + " WHERE " + Scalar(delete.Predicate);
				}
				default:
					throw new NotSupportedException("The MySQL provider does not run " + tree.GetType().Name + ".");
			}
		}

		/// <summary>
		/// A modification's target: its variable stands for the table itself.
		/// </summary>
		string Bind(DbExpressionBinding target)
		{
			var set = ((DbScanExpression)target.Expression).Target;
			string table = TableName(set);
			_Variables[target.VariableName] = table;
			return table;
		}

		static string TableName(EntitySetBase set)
		{
			return set.MetadataProperties.TryGetValue("Table", false, out MetadataProperty table) && table.Value is string name && name.Length > 0 ? name : set.Name;
		}

		static string Q(string identifier)
		{
			return "`" + identifier.Replace("`", "``") + "`";
		}

		/// <summary>
		/// The SELECT that a binding reads from: its input's own SELECT where canMerge allows, else
		/// that SELECT as a derived table named by the variable.
		/// </summary>
		Select Source(DbExpression input, string variable, Func<Select, bool> canMerge)
		{
			Select select;
			if (input is DbScanExpression scan)
			{
				select = new Select { From = Q(TableName(scan.Target)) + " AS " + Q(variable), Element = variable };
			}
			else
			{
				select = Relational(input);
				if (!canMerge(select) || select.Element == null)
					select = new Select { From = "(" + select + ") AS " + Q(variable), Element = variable };
			}
			_Variables[variable] = select.Element;
			return select;
		}

		string NewAlias()
		{
			return "Alias" + (++_Aliases);
		}

		Select Relational(DbExpression e)
		{
			switch (e)
			{
				case DbScanExpression scan:
				{
					string alias = NewAlias();
					return new Select { From = Q(TableName(scan.Target)) + " AS " + Q(alias), Element = alias };
				}
				case DbFilterExpression filter:
				{
					var select = Source(filter.Input.Expression, filter.Input.VariableName, s => s.Plain);
					select.Where.Add(Scalar(filter.Predicate));
					return select;
				}
				case DbProjectExpression project:
				{
					var select = Source(project.Input.Expression, project.Input.VariableName, s => s.Columns == null && s.GroupBy == null && !s.Distinct);
					select.Columns = Columns(project.Projection);
					select.Element = null;
					return select;
				}
				case DbSortExpression sort:
				{
					var select = Source(sort.Input.Expression, sort.Input.VariableName, s => s.Plain);
					select.OrderBy = OrderBy(sort.SortOrder);
					return select;
				}
				case DbSkipExpression skip:
				{
					var select = Source(skip.Input.Expression, skip.Input.VariableName, s => s.Plain);
					select.OrderBy = OrderBy(skip.SortOrder);
					select.Offset = Scalar(skip.Count);
					return select;
				}
				case DbLimitExpression limit:
				{
					var select = Source(limit.Argument, NewAlias(), s => s.Limit == null && !s.Distinct);
					select.Limit = Scalar(limit.Limit);
					return select;
				}
				case DbGroupByExpression groupBy:
				{
					var select = Source(groupBy.Input.Expression, groupBy.Input.VariableName, s => s.Plain);
					_Variables[groupBy.Input.GroupVariableName] = select.Element;
					var names = ((RowType)((CollectionType)groupBy.ResultType.EdmType).TypeUsage.EdmType).Properties.Select(p => p.Name).ToList();
					var keys = groupBy.Keys.Select(Scalar).ToList();
					var columns = keys.Concat(groupBy.Aggregates.Select(Aggregate)).Select((c, i) => c + " AS " + Q(names[i])).ToList();
					select.Columns = string.Join(", ", columns);
					if (keys.Count > 0)
						select.GroupBy = string.Join(", ", keys);
					select.Element = null;
					return select;
				}
				case DbDistinctExpression distinct:
				{
					var select = Source(distinct.Argument, NewAlias(), s => s.Columns != null && s.OrderBy == null && s.Limit == null && s.Offset == null);
					select.Distinct = true;
					return select;
				}
				case DbJoinExpression join:
				{
					string kind = join.ExpressionKind == DbExpressionKind.InnerJoin ? " INNER JOIN "
						: join.ExpressionKind == DbExpressionKind.LeftOuterJoin ? " LEFT OUTER JOIN "
						: throw new NotSupportedException("MySQL has no " + join.ExpressionKind + ".");
					string left = JoinSide(join.Left), right = JoinSide(join.Right);
					return new Select
					{
						From = left + kind + right + " ON " + Scalar(join.JoinCondition),
						Element = new Dictionary<string, object> { { join.Left.VariableName, join.Left.VariableName }, { join.Right.VariableName, join.Right.VariableName } }
					};
				}
				case DbCrossJoinExpression cross:
				{
					var sides = cross.Inputs.Select(JoinSide).ToList();
					return new Select { From = string.Join(" CROSS JOIN ", sides), Element = cross.Inputs.ToDictionary(i => i.VariableName, i => (object)i.VariableName) };
				}
				case DbNewInstanceExpression collection when collection.ResultType.EdmType is CollectionType:
				{
					// A collection constructor: one row a value, the value in column X.
					string alias = NewAlias();
					string rows = collection.Arguments.Count == 0 ? "SELECT NULL AS `X` FROM DUAL WHERE FALSE"
						: string.Join(" UNION ALL ", collection.Arguments.Select(a => "SELECT " + Scalar(a) + " AS `X`"));
					return new Select { From = "(" + rows + ") AS " + Q(alias), Element = alias };
				}
				default:
					throw new NotSupportedException("The MySQL provider does not translate " + e.ExpressionKind + ".");
			}
		}

		string JoinSide(DbExpressionBinding side)
		{
			_Variables[side.VariableName] = side.VariableName;
			if (side.Expression is DbScanExpression scan)
				return Q(TableName(scan.Target)) + " AS " + Q(side.VariableName);
			return "(" + Relational(side.Expression) + ") AS " + Q(side.VariableName);
		}

		string Columns(DbExpression projection)
		{
			if (projection is DbNewInstanceExpression row && row.ResultType.EdmType is RowType rowType)
				return string.Join(", ", row.Arguments.Select((a, i) => Scalar(a) + " AS " + Q(rowType.Properties[i].Name)));
			return Scalar(projection) + " AS `X`";
		}

		string OrderBy(IList<DbSortClause> keys)
		{
			return string.Join(", ", keys.Select(k => Scalar(k.Expression) + (k.Ascending ? " ASC" : " DESC")));
		}

		string Aggregate(DbAggregate aggregate)
		{
			var function = (DbFunctionAggregate)aggregate;
			string name = function.Function.Name.ToUpperInvariant();
			if (name == "BIGCOUNT")
				name = "COUNT";
			return name + "(" + (function.Distinct ? "DISTINCT " : "") + string.Join(", ", function.Arguments.Select(Scalar)) + ")";
		}

		/// <summary>
		/// What a variable or a member of a join row stands for.
		/// </summary>
		object Target(DbExpression instance)
		{
			if (instance is DbVariableReferenceExpression variable)
				return _Variables[variable.VariableName];
			var property = (DbPropertyExpression)instance;
			return ((Dictionary<string, object>)Target(property.Instance))[property.Property.Name];
		}

		string Scalar(DbExpression e)
		{
			switch (e)
			{
				case DbConstantExpression constant:
					return Constant(constant);
				case DbNullExpression _:
					return "NULL";
				case DbParameterReferenceExpression parameter:
					return "@" + parameter.ParameterName;
				case DbVariableReferenceExpression variable:
					return Q((string)_Variables[variable.VariableName]);
				case DbPropertyExpression property:
					return Q((string)Target(property.Instance)) + "." + Q(property.Property.Name);
				case DbComparisonExpression comparison:
					return "(" + Scalar(comparison.Left) + Operator(comparison.ExpressionKind) + Scalar(comparison.Right) + ")";
				case DbArithmeticExpression arithmetic when arithmetic.ExpressionKind == DbExpressionKind.UnaryMinus:
					return "(-" + Scalar(arithmetic.Arguments[0]) + ")";
				case DbArithmeticExpression arithmetic:
					return "(" + Scalar(arithmetic.Arguments[0]) + Operator(arithmetic.ExpressionKind) + Scalar(arithmetic.Arguments[1]) + ")";
				case DbAndExpression and:
					return "(" + Scalar(and.Left) + " AND " + Scalar(and.Right) + ")";
				case DbOrExpression or:
					return "(" + Scalar(or.Left) + " OR " + Scalar(or.Right) + ")";
				case DbNotExpression not:
					return "(NOT " + Scalar(not.Argument) + ")";
				case DbIsNullExpression isNull:
					return "(" + Scalar(isNull.Argument) + " IS NULL)";
				case DbLikeExpression like:
					return "(" + Scalar(like.Argument) + " LIKE " + Scalar(like.Pattern) + (like.Escape is DbNullExpression ? "" : " ESCAPE " + Scalar(like.Escape)) + ")";
				case DbCaseExpression @case:
					return "(CASE" + string.Concat(@case.When.Select((w, i) => " WHEN " + Scalar(w) + " THEN " + Scalar(@case.Then[i])))
						+ (@case.Else is DbNullExpression ? "" : " ELSE " + Scalar(@case.Else)) + " END)";
				case DbCastExpression cast:
					return "CAST(" + Scalar(cast.Argument) + " AS " + CastType(cast.ResultType) + ")";
				case DbFunctionExpression function:
					return Function(function);
				case DbElementExpression element:
					return "(" + Relational(element.Argument) + ")";
				case DbIsEmptyExpression isEmpty:
					return "(NOT EXISTS (" + Relational(isEmpty.Argument) + "))";
				default:
					throw new NotSupportedException("The MySQL provider does not translate " + e.ExpressionKind + ".");
			}
		}

		static string Operator(DbExpressionKind kind)
		{
			switch (kind)
			{
				case DbExpressionKind.Equals: return " = ";
				case DbExpressionKind.NotEquals: return " <> ";
				case DbExpressionKind.LessThan: return " < ";
				case DbExpressionKind.LessThanOrEquals: return " <= ";
				case DbExpressionKind.GreaterThan: return " > ";
				case DbExpressionKind.GreaterThanOrEquals: return " >= ";
				case DbExpressionKind.Plus: return " + ";
				case DbExpressionKind.Minus: return " - ";
				case DbExpressionKind.Multiply: return " * ";
				case DbExpressionKind.Divide: return " / ";
				case DbExpressionKind.Modulo: return " % ";
				default: throw new NotSupportedException(kind.ToString());
			}
		}

		string Constant(DbConstantExpression constant)
		{
			switch (constant.Value)
			{
				case bool b:
					return b ? "TRUE" : "FALSE";
				case byte _: case sbyte _: case short _: case int _: case long _:
					return Convert.ToString(constant.Value, CultureInfo.InvariantCulture);
				default:
					var parameter = new MySqlParameter("c" + _Command.Parameters.Count, constant.Value) { DbType = GetDbType(constant.ResultType) };
					_Command.Parameters.Add(parameter);
					return "@" + parameter.ParameterName;
			}
		}

		static string CastType(TypeUsage type)
		{
			switch (((PrimitiveType)type.EdmType).PrimitiveTypeKind)
			{
				case PrimitiveTypeKind.Boolean: case PrimitiveTypeKind.Byte: case PrimitiveTypeKind.SByte:
				case PrimitiveTypeKind.Int16: case PrimitiveTypeKind.Int32: case PrimitiveTypeKind.Int64:
					return "SIGNED";
				case PrimitiveTypeKind.Decimal: return "DECIMAL(65, 30)";
				case PrimitiveTypeKind.Single: case PrimitiveTypeKind.Double: return "DOUBLE";
				case PrimitiveTypeKind.DateTime: return "DATETIME";
				case PrimitiveTypeKind.Time: return "TIME";
				case PrimitiveTypeKind.Binary: return "BINARY";
				default: return "CHAR";
			}
		}

		/// <summary>
		/// The canonical functions that LINQ queries give, in MySQL's spelling; store functions by
		/// their own name.
		/// </summary>
		string Function(DbFunctionExpression function)
		{
			var args = function.Arguments.Select(Scalar).ToList();
			if (function.Function.NamespaceName != "Edm")
				return function.Function.Name + "(" + string.Join(", ", args) + ")";
			switch (function.Function.Name)
			{
				case "Contains": return "(LOCATE(" + args[1] + ", " + args[0] + ") > 0)";
				case "StartsWith": return "(LEFT(" + args[0] + ", CHAR_LENGTH(" + args[1] + ")) = " + args[1] + ")";
				case "EndsWith": return "(RIGHT(" + args[0] + ", CHAR_LENGTH(" + args[1] + ")) = " + args[1] + ")";
				case "IndexOf": return "LOCATE(" + args[0] + ", " + args[1] + ")";
				case "Length": return "CHAR_LENGTH(" + args[0] + ")";
				case "ToUpper": return "UPPER(" + args[0] + ")";
				case "ToLower": return "LOWER(" + args[0] + ")";
				case "Trim": return "TRIM(" + args[0] + ")";
				case "LTrim": return "LTRIM(" + args[0] + ")";
				case "RTrim": return "RTRIM(" + args[0] + ")";
				case "Concat": return "CONCAT(" + args[0] + ", " + args[1] + ")";
				case "Substring": return "SUBSTRING(" + string.Join(", ", args) + ")";
				case "Year": case "Month": case "Day": case "Hour": case "Minute": case "Second":
					return function.Function.Name.ToUpperInvariant() + "(" + args[0] + ")";
				case "TruncateTime": return "CAST(DATE(" + args[0] + ") AS DATETIME)";
				case "CurrentDateTime": return "NOW()";
				case "Abs": case "Floor": case "Ceiling": case "Round":
					return function.Function.Name.ToUpperInvariant() + "(" + string.Join(", ", args) + ")";
				default:
					throw new NotSupportedException("The MySQL provider does not translate Edm." + function.Function.Name + ".");
			}
		}

		public static DbType GetDbType(TypeUsage type)
		{
			switch (((PrimitiveType)type.EdmType).PrimitiveTypeKind)
			{
				case PrimitiveTypeKind.Boolean: return DbType.Boolean;
				case PrimitiveTypeKind.Byte: return DbType.Byte;
				case PrimitiveTypeKind.SByte: return DbType.SByte;
				case PrimitiveTypeKind.Int16: return DbType.Int16;
				case PrimitiveTypeKind.Int32: return DbType.Int32;
				case PrimitiveTypeKind.Int64: return DbType.Int64;
				case PrimitiveTypeKind.Single: return DbType.Single;
				case PrimitiveTypeKind.Double: return DbType.Double;
				case PrimitiveTypeKind.Decimal: return DbType.Decimal;
				case PrimitiveTypeKind.DateTime: return DbType.DateTime;
				case PrimitiveTypeKind.Time: return DbType.Time;
				case PrimitiveTypeKind.Guid: return DbType.Guid;
				case PrimitiveTypeKind.Binary: return DbType.Binary;
				default: return DbType.String;
			}
		}
	}
}
