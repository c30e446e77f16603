// Stand-in for MySQL's Entity Framework 6 provider (MySql.Data.EntityFramework), which NuGet does not
// serve here. Written from what Entity Framework 6 asks of a provider: a provider manifest of the
// MySQL/MariaDB column types (ProviderManifest.xml), and MySQL SQL for the command trees of queries
// (scan, filter, project, sort, skip/take, group/count, joins, canonical string functions) and of
// SaveChanges (insert with identity keys, update, delete), run through MySql.Data's MySqlCommand.
using System;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Core;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Xml;
using MySql.Data.MySqlClient;

namespace MySql.Data.EntityFramework
{
	public class MySqlProviderServices : DbProviderServices
	{
		public static readonly MySqlProviderServices Instance = new MySqlProviderServices();

		protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
		{
			var command = new MySqlCommand();
			command.CommandText = new SqlGenerator(command).Generate(commandTree);
			foreach (var parameter in commandTree.Parameters)
				command.Parameters.Add(new MySqlParameter { ParameterName = parameter.Key, DbType = SqlGenerator.GetDbType(parameter.Value) });
			return CreateCommandDefinition(command);
		}

		protected override string GetDbProviderManifestToken(DbConnection connection)
		{
			return "5.7";
		}

		protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
		{
			return new MySqlProviderManifest();
		}
	}

	/// <summary>
	/// The column types of ProviderManifest.xml and their EDM counterparts.
	/// </summary>
	public class MySqlProviderManifest : DbXmlEnabledProviderManifest
	{
		public MySqlProviderManifest()
			: base(XmlReader.Create(typeof(MySqlProviderManifest).Assembly.GetManifestResourceStream("MySql.Data.EntityFramework.ProviderManifest.xml")))
		{
		}

		protected override XmlReader GetDbInformation(string informationType)
		{
			throw new ProviderIncompatibleException("The MySQL provider has no " + informationType + ".");
		}

		public override TypeUsage GetEdmType(TypeUsage storeType)
		{
			var kind = ((PrimitiveType)storeType.EdmType).PrimitiveTypeKind;
			return WithFacets(PrimitiveType.GetEdmPrimitiveType(kind), storeType, storeType.EdmType.Name == "char");
		}

		public override TypeUsage GetStoreType(TypeUsage edmType)
		{
			var kind = ((PrimitiveType)edmType.EdmType).PrimitiveTypeKind;
			string name;
			switch (kind)
			{
				case PrimitiveTypeKind.Boolean: name = "bool"; break;
				case PrimitiveTypeKind.Byte: name = "utinyint"; break;
				case PrimitiveTypeKind.SByte: name = "tinyint"; break;
				case PrimitiveTypeKind.Int16: name = "smallint"; break;
				case PrimitiveTypeKind.Int32: name = "int"; break;
				case PrimitiveTypeKind.Int64: name = "bigint"; break;
				case PrimitiveTypeKind.Single: name = "float"; break;
				case PrimitiveTypeKind.Double: name = "double"; break;
				case PrimitiveTypeKind.Decimal: name = "decimal"; break;
				case PrimitiveTypeKind.DateTime: name = "datetime"; break;
				case PrimitiveTypeKind.Time: name = "time"; break;
				case PrimitiveTypeKind.Binary: name = "longblob"; break;
				case PrimitiveTypeKind.String:
					bool fixedLength = edmType.Facets.TryGetValue("FixedLength", false, out Facet fixedFacet) && fixedFacet.Value is bool b && b;
					int maxLength = MaxLength(edmType) ?? int.MaxValue;
					name = fixedLength && maxLength <= 255 ? "char" : maxLength <= 65535 ? "varchar" : "longtext";
					break;
				default:
					throw new NotSupportedException("No MySQL column type for " + kind + ".");
			}
			return WithFacets(StoreTypeNameToStorePrimitiveType[name], edmType, name == "char");
		}

		static int? MaxLength(TypeUsage type)
		{
			return type.Facets.TryGetValue("MaxLength", false, out Facet facet) && !facet.IsUnbounded && facet.Value != null ? (int?)Convert.ToInt32(facet.Value) : null;
		}

		static TypeUsage WithFacets(PrimitiveType type, TypeUsage facets, bool fixedLength)
		{
			switch (type.PrimitiveTypeKind)
			{
				case PrimitiveTypeKind.String:
					int? maxLength = MaxLength(facets);
					return maxLength.HasValue ? TypeUsage.CreateStringTypeUsage(type, true, fixedLength, maxLength.Value)
						: TypeUsage.CreateStringTypeUsage(type, true, fixedLength);
				case PrimitiveTypeKind.Decimal:
					if (facets.Facets.TryGetValue("Precision", false, out Facet precision) && precision.Value != null
						&& facets.Facets.TryGetValue("Scale", false, out Facet scale) && scale.Value != null)
						return TypeUsage.CreateDecimalTypeUsage(type, Convert.ToByte(precision.Value), Convert.ToByte(scale.Value));
					return TypeUsage.CreateDecimalTypeUsage(type);
				case PrimitiveTypeKind.DateTime:
					return TypeUsage.CreateDateTimeTypeUsage(type, null);
				case PrimitiveTypeKind.Time:
					return TypeUsage.CreateTimeTypeUsage(type, null);
				case PrimitiveTypeKind.Binary:
					return TypeUsage.CreateBinaryTypeUsage(type, false);
				default:
					return TypeUsage.CreateDefaultTypeUsage(type);
			}
		}
	}
}
