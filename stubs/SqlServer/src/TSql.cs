// A stand-in for Microsoft's SQL Server client provider: rewrites the T-SQL that this code sends
// (LINQ to SQL, the schema tool, the schema reader) where MariaDB in sql_mode MSSQL refuses
// it, and leaves the rest as it is.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServer
{
	public static class TSql
	{
		/// <summary>
		/// Quoted text ('..', [..], "..") is masked as \x01n\x02 while rewriting, so that no rule
		/// looks into a name or a literal; Name is a masked or a plain name.
		/// </summary>
		private const string Name = @"(?:\x01\d+\x02|\w+)";
		private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;

		private static readonly Regex DboPrefix = new Regex(@"\[dbo\]\.|\bdbo\.(?=\[|\w)", Options);
		private static readonly Regex Placeholder = new Regex(@"\x01(\d+)\x02");

		// "SET ARITHABORT ON": T-SQL session options, nothing to do here.
		private static readonly Regex SessionOption = new Regex(@"^[ \t]*SET[ \t]+\w+[ \t]+(?:ON|OFF)[ \t]*$", Options | RegexOptions.Multiline);

		// T-SQL runs a batch whose statements are separated by line breaks: a blank line, or a line
		// that starts a new statement.
		private static readonly Regex StatementBreak = new Regex(@";|\r?\n[ \t]*\r?\n\s*|\r?\n(?=(?:CREATE|ALTER|DROP|INSERT|UPDATE|DELETE)\b)", Options);

		private static readonly Regex CreateDatabase = new Regex(@"^CREATE\s+DATABASE\s+(" + Name + ")", Options);
		private static readonly Regex AlterDatabase = new Regex(@"^ALTER\s+DATABASE\b", Options);
		private static readonly Regex TableDdl = new Regex(@"^(?:CREATE|ALTER)\s+TABLE\b", Options);
		private static readonly Regex ColumnType = new Regex(@"((?:\(|,|\bADD\s|\bCOLUMN\s)\s*" + Name + @"\s+)(" + Name + @")(\s*\(\s*(?:\d+|MAX)\s*\))?", Options);
		private static readonly Regex Identity = new Regex(@"\bIDENTITY\b(?:\s*\(\s*\d+\s*,\s*\d+\s*\))?", Options);
		private static readonly Regex IdentityColumn = new Regex(@"[(,]\s*(" + Name + @")\s+[^,]*?\bAUTO_INCREMENT\b", Options);
		private static readonly Regex Clustered = new Regex(@"\b(?:NON)?CLUSTERED\b", Options);
		private static readonly Regex OnFileGroup = new Regex(@"\b(?:TEXTIMAGE_)?ON\s+(\x01\d+\x02)", Options);
		private static readonly Regex WithCheck = new Regex(@"\bWITH\s+(?:NO)?CHECK\s+(?=ADD\b)", Options);
		private static readonly Regex NamedDefault = new Regex(@"\bCONSTRAINT\s+" + Name + @"\s+(?=DEFAULT\b)", Options);
		private static readonly Regex AlterColumn = new Regex(@"\bALTER\s+COLUMN\b", Options);

		private static readonly Regex ScopeIdentity = new Regex(@"\bCONVERT\s*\(\s*Int\s*,\s*SCOPE_IDENTITY\s*\(\s*\)\s*\)|\bSCOPE_IDENTITY\s*\(\s*\)|@@IDENTITY\b", Options);
		private static readonly Regex Convert = new Regex(@"\bCONVERT\s*\(", Options);
		private static readonly Regex Top = new Regex(@"\bSELECT\s+(DISTINCT\s+)?TOP\s*(?:\(([^()]+)\)|(\d+))\s*", Options);
		private static readonly Regex StarAfterList = new Regex(@",\s*\*(?=\s+FROM\s+(" + Name + @"(?:\." + Name + @")*)(?:\s+(?:AS\s+)?(?!(?:WHERE|JOIN|INNER|LEFT|RIGHT|FULL|CROSS|ORDER|GROUP|ON|UNION)\b)(" + Name + "))?)", Options);
		// LINQ counts a set as COUNT(*) FROM (SELECT NULL AS [EMPTY] FROM ... WHERE ...) AS [t5];
		// MariaDB sees no outer column inside such a derived table, so the set is counted directly.
		private static readonly Regex CountOfEmpty = new Regex(@"\bCOUNT\s*\(\s*\*\s*\)\s*FROM\s*\(\s*SELECT\s+NULL\s+AS\s+" + Name + @"\s+(?=FROM\b)", Options);
		private static readonly Regex DerivedAlias = new Regex(@"^\)\s*(?:AS\s+)?" + Name, Options);
		private static readonly Regex ColumnProperty = new Regex(@"\bCOLUMNPROPERTY\s*\(", Options);
		private static readonly Regex ObjectId = new Regex(@"^OBJECT_ID\s*\((.*)\)$", Options | RegexOptions.Singleline);
		private static readonly Regex View = new Regex(@"\bINFORMATION_SCHEMA\.(TABLES|COLUMNS|TABLE_CONSTRAINTS|KEY_COLUMN_USAGE|REFERENTIAL_CONSTRAINTS)\b", Options);

		/// <summary>
		/// SQL Server's INFORMATION_SCHEMA views over this database only: catalog = the database,
		/// schema = dbo, SQL Server's type names (with -1 for a (max) length), and primary keys named
		/// PK_table (MariaDB names every one PRIMARY).
		/// </summary>
		private static readonly Dictionary<string, string> Views = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			{ "TABLES", "SELECT TABLE_SCHEMA AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, TABLE_NAME, TABLE_TYPE " +
				"FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE()" },
			{ "COLUMNS", "SELECT TABLE_SCHEMA AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, TABLE_NAME, COLUMN_NAME, ORDINAL_POSITION, COLUMN_DEFAULT, IS_NULLABLE, " +
				"CASE WHEN COLUMN_TYPE LIKE 'tinyint(1)%' THEN 'bit' WHEN DATA_TYPE IN ('varchar', 'text', 'mediumtext', 'longtext') THEN 'nvarchar' " +
				"WHEN DATA_TYPE = 'char' THEN 'nchar' WHEN DATA_TYPE = 'double' THEN 'float' WHEN DATA_TYPE = 'float' THEN 'real' " +
				"WHEN DATA_TYPE LIKE '%blob' THEN 'varbinary' ELSE DATA_TYPE END AS DATA_TYPE, " +
				"CASE WHEN DATA_TYPE LIKE '%text' OR DATA_TYPE LIKE '%blob' THEN -1 ELSE CHARACTER_MAXIMUM_LENGTH END AS CHARACTER_MAXIMUM_LENGTH, " +
				"CHARACTER_OCTET_LENGTH, NUMERIC_PRECISION, NUMERIC_SCALE, DATETIME_PRECISION, CHARACTER_SET_NAME, COLLATION_NAME " +
				"FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE()" },
			{ "TABLE_CONSTRAINTS", "SELECT TABLE_SCHEMA AS CONSTRAINT_CATALOG, 'dbo' AS CONSTRAINT_SCHEMA, " +
				"CASE CONSTRAINT_NAME WHEN 'PRIMARY' THEN CONCAT('PK_', TABLE_NAME) ELSE CONSTRAINT_NAME END AS CONSTRAINT_NAME, " +
				"TABLE_SCHEMA AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, TABLE_NAME, CONSTRAINT_TYPE " +
				"FROM information_schema.TABLE_CONSTRAINTS WHERE CONSTRAINT_SCHEMA = DATABASE()" },
			{ "KEY_COLUMN_USAGE", "SELECT TABLE_SCHEMA AS CONSTRAINT_CATALOG, 'dbo' AS CONSTRAINT_SCHEMA, " +
				"CASE CONSTRAINT_NAME WHEN 'PRIMARY' THEN CONCAT('PK_', TABLE_NAME) ELSE CONSTRAINT_NAME END AS CONSTRAINT_NAME, " +
				"TABLE_SCHEMA AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, TABLE_NAME, COLUMN_NAME, ORDINAL_POSITION " +
				"FROM information_schema.KEY_COLUMN_USAGE WHERE CONSTRAINT_SCHEMA = DATABASE()" },
			{ "REFERENTIAL_CONSTRAINTS", "SELECT CONSTRAINT_SCHEMA AS CONSTRAINT_CATALOG, 'dbo' AS CONSTRAINT_SCHEMA, CONSTRAINT_NAME, " +
				"UNIQUE_CONSTRAINT_SCHEMA AS UNIQUE_CONSTRAINT_CATALOG, 'dbo' AS UNIQUE_CONSTRAINT_SCHEMA, " +
				"CASE UNIQUE_CONSTRAINT_NAME WHEN 'PRIMARY' THEN CONCAT('PK_', REFERENCED_TABLE_NAME) ELSE UNIQUE_CONSTRAINT_NAME END AS UNIQUE_CONSTRAINT_NAME, " +
				"MATCH_OPTION, UPDATE_RULE, DELETE_RULE " +
				"FROM information_schema.REFERENTIAL_CONSTRAINTS WHERE CONSTRAINT_SCHEMA = DATABASE()" },
		};

		/// <summary>
		/// The MariaDB statements, separated by ';', for a T-SQL batch.
		/// </summary>
		public static string ToMariaDb(string sql)
		{
			if (string.IsNullOrWhiteSpace(sql))
			{
				return sql;
			}

			var quoted = new List<string>();
			var text = SessionOption.Replace(Mask(DboPrefix.Replace(sql, ""), quoted), "");
			var statements = StatementBreak.Split(text)
				.Select(s => s.Trim())
				.Where(s => s.Length > 0)
				.Select(s => Statement(s, quoted))
				.ToList();
			if (statements.Count == 0)
			{
				return "DO 0";
			}
			return Placeholder.Replace(string.Join(";\n", statements), m => quoted[int.Parse(m.Groups[1].Value)]);
		}

		private static string Statement(string s, List<string> quoted)
		{
			var createDatabase = CreateDatabase.Match(s);
			if (createDatabase.Success)
			{
				// Files, sizes and collation are SQL Server's business.
				return "CREATE DATABASE " + createDatabase.Groups[1].Value;
			}
			if (AlterDatabase.IsMatch(s))
			{
				// SET SINGLE_USER WITH ROLLBACK IMMEDIATE and the like: MariaDB's DROP DATABASE
				// needs no such thing.
				return "DO 0";
			}
			if (TableDdl.IsMatch(s))
			{
				s = TableStatement(s, quoted);
			}

			s = ScopeIdentity.Replace(s, "LAST_INSERT_ID()");
			s = Calls(s, Convert, args => args.Count < 2 ? null : "CAST(" + args[1] + " AS " + CastType(args[0]) + ")");
			s = Tops(s);
			s = CountsOfEmpty(s);
			s = StarAfterList.Replace(s, m => ", " + (m.Groups[2].Success ? m.Groups[2].Value : m.Groups[1].Value) + ".*");
			s = View.Replace(s, m => "(" + Views[m.Groups[1].Value] + ")");
			s = Calls(s, ColumnProperty, args => IsIdentityProperty(args, quoted));
			return s;
		}

		private static string TableStatement(string s, List<string> quoted)
		{
			s = ColumnType.Replace(s, m => m.Groups[1].Value + (DdlType(Unmask(m.Groups[2].Value, quoted), m.Groups[3].Value) ?? m.Value.Substring(m.Groups[1].Length)));
			s = Identity.Replace(s, "AUTO_INCREMENT");
			s = Clustered.Replace(s, "");
			s = OnFileGroup.Replace(s, m => Unmask(m.Groups[1].Value, quoted).Equals("[PRIMARY]", StringComparison.OrdinalIgnoreCase) ? "" : m.Value);
			s = WithCheck.Replace(s, "");
			s = NamedDefault.Replace(s, "");
			s = AlterColumn.Replace(s, "MODIFY COLUMN");

			// MariaDB wants an AUTO_INCREMENT column to head a key; the schema tool creates its tables without
			// keys and adds the primary key afterwards.
			var identity = IdentityColumn.Match(s);
			if (s.StartsWith("CREATE", StringComparison.OrdinalIgnoreCase) && identity.Success
				&& !Regex.IsMatch(s, @"\bPRIMARY\s+KEY\b", Options) && s.EndsWith(")"))
			{
				s = s.Substring(0, s.Length - 1).TrimEnd() + ",\nKEY (" + identity.Groups[1].Value + "))";
			}
			return s;
		}

		/// <summary>
		/// MariaDB's type for a T-SQL column type ([int] or int, size "(n)", "(max)" or ""); null
		/// for a word that is no type.
		/// </summary>
		private static string DdlType(string name, string size)
		{
			name = name.Trim('[', ']').ToLowerInvariant();
			size = Regex.Replace(size, @"\s+", "").ToLowerInvariant();
			switch (name)
			{
				case "nvarchar":
				case "varchar":
					return size == "(max)" ? "LONGTEXT" : "VARCHAR" + size;
				case "ntext":
				case "text":
					return "LONGTEXT";
				case "nchar":
				case "char":
					return "CHAR" + size;
				case "bit":
					return "TINYINT(1)";
				case "int":
				case "bigint":
				case "smallint":
				case "tinyint":
				case "datetime":
				case "date":
				case "float":
				case "real":
				case "decimal":
					return name.ToUpperInvariant() + size;
				default:
					return null;
			}
		}

		private static string CastType(string type)
		{
			var m = Regex.Match(type.Trim(), @"^(\w+)\s*(?:\((.*)\))?$", RegexOptions.Singleline);
			var size = m.Groups[2].Success ? m.Groups[2].Value.Trim() : null;
			switch (m.Groups[1].Value.ToLowerInvariant())
			{
				case "int":
				case "bigint":
				case "smallint":
				case "tinyint":
					return "SIGNED";
				case "bit":
					return "UNSIGNED";
				case "nvarchar":
				case "varchar":
				case "nchar":
				case "char":
				case "ntext":
				case "text":
					return size != null && Regex.IsMatch(size, @"^\d+$") ? "CHAR(" + size + ")" : "CHAR";
				case "decimal":
				case "numeric":
					return "DECIMAL(" + (size ?? "18,0") + ")";
				case "money":
					return "DECIMAL(19,4)";
				case "float":
					return "DOUBLE";
				case "real":
					return "FLOAT";
				case "datetime":
				case "datetime2":
				case "smalldatetime":
					return "DATETIME(3)";
				case "uniqueidentifier":
					return "CHAR(36)";
				default:
					return type;
			}
		}

		/// <summary>
		/// COLUMNPROPERTY(OBJECT_ID(table), column, 'IsIdentity'): whether MariaDB's column is
		/// AUTO_INCREMENT (1, 0, or NULL for no such column).
		/// </summary>
		private static string IsIdentityProperty(List<string> args, List<string> quoted)
		{
			if (args.Count != 3 || !Unmask(args[2], quoted).Equals("'IsIdentity'", StringComparison.OrdinalIgnoreCase))
			{
				return null;
			}
			var objectId = ObjectId.Match(args[0]);
			var table = objectId.Success ? objectId.Groups[1].Value : args[0];
			return "(SELECT i.EXTRA LIKE '%auto_increment%' FROM information_schema.COLUMNS AS i " +
				"WHERE i.TABLE_SCHEMA = DATABASE() AND i.TABLE_NAME = " + table + " AND i.COLUMN_NAME = " + args[1] + ")";
		}

		/// <summary>
		/// SELECT TOP (n) ... becomes SELECT ... LIMIT n, at the end of that SELECT (the end of the
		/// statement or of the parentheses around it).
		/// </summary>
		private static string Tops(string s)
		{
			Match m;
			while ((m = Top.Match(s)).Success)
			{
				var count = m.Groups[2].Success ? m.Groups[2].Value.Trim() : m.Groups[3].Value;
				var head = s.Substring(0, m.Index) + "SELECT " + m.Groups[1].Value;
				var rest = s.Substring(m.Index + m.Length);
				var end = ScopeEnd(rest, 0);
				s = head + rest.Substring(0, end).TrimEnd() + " LIMIT " + count + rest.Substring(end);
			}
			return s;
		}

		private static string CountsOfEmpty(string s)
		{
			Match m;
			while ((m = CountOfEmpty.Match(s)).Success)
			{
				var open = m.Index + m.Length;
				var end = ScopeEnd(s, open);
				var alias = DerivedAlias.Match(s.Substring(end));
				s = s.Substring(0, m.Index) + "COUNT(*) " + s.Substring(open, end - open).TrimEnd() + s.Substring(end + alias.Length);
			}
			return s;
		}

		/// <summary>
		/// Rewrites each call NAME(arg, ...) that the pattern finds; rewrite gives null to leave one
		/// as it is.
		/// </summary>
		private static string Calls(string s, Regex call, Func<List<string>, string> rewrite)
		{
			var from = 0;
			Match m;
			while ((m = call.Match(s, from)).Success)
			{
				var open = m.Index + m.Length;
				var close = ScopeEnd(s, open);
				string replacement = null;
				if (close < s.Length)
				{
					var args = new List<string>();
					var depth = 0;
					var start = open;
					for (var i = open; i < close; i++)
					{
						depth += s[i] == '(' ? 1 : s[i] == ')' ? -1 : 0;
						if (depth == 0 && s[i] == ',')
						{
							args.Add(s.Substring(start, i - start).Trim());
							start = i + 1;
						}
					}
					args.Add(s.Substring(start, close - start).Trim());
					replacement = rewrite(args);
				}
				if (replacement == null)
				{
					from = open;
					continue;
				}
				s = s.Substring(0, m.Index) + replacement + s.Substring(close + 1);
				from = m.Index;
			}
			return s;
		}

		/// <summary>
		/// Where the scope that is open at index from ends: its closing parenthesis, or the end.
		/// </summary>
		private static int ScopeEnd(string s, int from)
		{
			var depth = 0;
			for (var i = from; i < s.Length; i++)
			{
				if (s[i] == '(')
				{
					depth++;
				}
				else if (s[i] == ')')
				{
					if (depth == 0)
					{
						return i;
					}
					depth--;
				}
			}
			return s.Length;
		}

		private static string Mask(string sql, List<string> quoted)
		{
			var text = new StringBuilder();
			var i = 0;
			while (i < sql.Length)
			{
				var c = sql[i];
				if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
				{
					// A comment: dropped, so that no ';' lands in it.
					while (i < sql.Length && sql[i] != '\n')
					{
						i++;
					}
					continue;
				}
				if (c != '\'' && c != '"' && c != '[')
				{
					text.Append(c);
					i++;
					continue;
				}
				// Up to the closing quote; a doubled one ('', ]]) stays inside.
				var close = c == '[' ? ']' : c;
				var end = i + 1;
				while (end < sql.Length)
				{
					if (sql[end] == close)
					{
						if (end + 1 < sql.Length && sql[end + 1] == close)
						{
							end += 2;
							continue;
						}
						break;
					}
					end++;
				}
				end = Math.Min(end, sql.Length - 1);
				text.Append('\x01').Append(quoted.Count).Append('\x02');
				quoted.Add(sql.Substring(i, end - i + 1));
				i = end + 1;
			}
			return text.ToString();
		}

		private static string Unmask(string s, List<string> quoted)
		{
			return Placeholder.Replace(s, m => quoted[int.Parse(m.Groups[1].Value)]);
		}
	}
}
