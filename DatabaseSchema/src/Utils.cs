/*
 * Converts SQL Server and ODBC column type enums to provider-neutral DbType values through two
 * lookup tables built once, when the class is first used. Each GetDbType overload checks its own
 * table and throws ArgumentException for any type not listed, so SqlColumn.DbType surfaces an
 * unsupported column type as an exception instead of a default. Several native types share one
 * DbType, so the mapping can't be reversed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;


namespace DatabaseSchema
{
	/// <summary>
	/// Maps provider-specific types to DbType; any type not listed throws ArgumentException rather
	/// than guessing.
	/// </summary>
	public static class Utils
	{
        /// <summary>
        /// Written only in the static constructor and read only by GetDbType(SqlDbType); the ODBC
        /// table below follows the same rule.
        /// </summary>
        static Dictionary<SqlDbType, DbType> _sqlDataTypes;
        static Dictionary<OdbcType, DbType> _odbcDataTypes;

        /// <summary>
        /// The runtime runs this once, before any member is used; if an Add threw here, every later
        /// call into Utils would fail with TypeInitializationException.
        /// </summary>
        static Utils()
        {
            // Each map is filled once in the static constructor; Add throws on a duplicate key, so
            // each type may appear only once.
            _sqlDataTypes = new Dictionary<SqlDbType, DbType>();
		    // Native Sql Server type -> .NET Framework type
		    _sqlDataTypes.Add(SqlDbType.BigInt, DbType.Int64);
		    _sqlDataTypes.Add(SqlDbType.Binary, DbType.Binary);
		    _sqlDataTypes.Add(SqlDbType.Bit, DbType.Boolean);
		    // Non-Unicode types map to the Ansi DbTypes and N-prefixed types to String, with
		    // fixed-length kinds keeping FixedLength: char(10) gives AnsiStringFixedLength,
		    // nchar(10) gives StringFixedLength.
		    _sqlDataTypes.Add(SqlDbType.Char, DbType.AnsiStringFixedLength);
		    _sqlDataTypes.Add(SqlDbType.DateTime, DbType.DateTime);
		    _sqlDataTypes.Add(SqlDbType.Decimal, DbType.Decimal);
		    _sqlDataTypes.Add(SqlDbType.Float, DbType.Double);
		    _sqlDataTypes.Add(SqlDbType.Image, DbType.Binary);
		    _sqlDataTypes.Add(SqlDbType.Int, DbType.Int32);
		    // Money and SmallMoney both become Currency, so their range difference is not kept.
		    _sqlDataTypes.Add(SqlDbType.Money, DbType.Currency);
		    _sqlDataTypes.Add(SqlDbType.NChar, DbType.StringFixedLength);
		    _sqlDataTypes.Add(SqlDbType.NText, DbType.String);
		    _sqlDataTypes.Add(SqlDbType.NVarChar, DbType.String);
		    _sqlDataTypes.Add(SqlDbType.Real, DbType.Single);
		    // SmallDateTime and DateTime both become DateTime, so the coarser precision of
		    // SmallDateTime is not kept.
		    _sqlDataTypes.Add(SqlDbType.SmallDateTime, DbType.DateTime);
		    _sqlDataTypes.Add(SqlDbType.SmallInt, DbType.Int16);
		    _sqlDataTypes.Add(SqlDbType.SmallMoney, DbType.Currency);
		    _sqlDataTypes.Add(SqlDbType.Text, DbType.String);
		    // Timestamp in SQL Server is a row-version value, not a date, hence Binary.
		    _sqlDataTypes.Add(SqlDbType.Timestamp, DbType.Binary);
		    _sqlDataTypes.Add(SqlDbType.TinyInt, DbType.Byte);
		    _sqlDataTypes.Add(SqlDbType.Udt, DbType.Object);
		    _sqlDataTypes.Add(SqlDbType.UniqueIdentifier, DbType.Guid);
		    _sqlDataTypes.Add(SqlDbType.VarBinary, DbType.Binary);
		    _sqlDataTypes.Add(SqlDbType.VarChar, DbType.AnsiString);
            // Variant and Udt have no fixed shape, so they map to Object.
            _sqlDataTypes.Add(SqlDbType.Variant, DbType.Object);
		    _sqlDataTypes.Add(SqlDbType.Xml, DbType.Xml);

            _odbcDataTypes = new Dictionary<OdbcType, DbType>();
            _odbcDataTypes.Add(OdbcType.BigInt, DbType.Int64);
            _odbcDataTypes.Add(OdbcType.Binary, DbType.Binary);
            _odbcDataTypes.Add(OdbcType.Bit, DbType.Boolean);
            _odbcDataTypes.Add(OdbcType.Char, DbType.AnsiStringFixedLength);
            // Unlike the SQL Server table, this one has a Date entry, which maps to DbType.Date
            // rather than DateTime.
            _odbcDataTypes.Add(OdbcType.Date, DbType.Date);
            _odbcDataTypes.Add(OdbcType.DateTime, DbType.DateTime);
            _odbcDataTypes.Add(OdbcType.Decimal, DbType.Decimal);
            _odbcDataTypes.Add(OdbcType.Double, DbType.Double);
            _odbcDataTypes.Add(OdbcType.Image, DbType.Binary);
            _odbcDataTypes.Add(OdbcType.Int, DbType.Int32);
            // OdbcType has its own Numeric member, so it maps straight to Decimal without the name
            // rewrite SqlColumn applies.
            _odbcDataTypes.Add(OdbcType.Numeric, DbType.Decimal);
            _odbcDataTypes.Add(OdbcType.NChar, DbType.StringFixedLength);
            _odbcDataTypes.Add(OdbcType.NText, DbType.String);
            _odbcDataTypes.Add(OdbcType.NVarChar, DbType.String);
            _odbcDataTypes.Add(OdbcType.Real, DbType.Single);
            _odbcDataTypes.Add(OdbcType.SmallDateTime, DbType.DateTime);
            _odbcDataTypes.Add(OdbcType.SmallInt, DbType.Int16);
            _odbcDataTypes.Add(OdbcType.Text, DbType.String);
            _odbcDataTypes.Add(OdbcType.Timestamp, DbType.Binary);
            _odbcDataTypes.Add(OdbcType.TinyInt, DbType.Byte);
            _odbcDataTypes.Add(OdbcType.UniqueIdentifier, DbType.Guid);
            _odbcDataTypes.Add(OdbcType.VarBinary, DbType.Binary);
            _odbcDataTypes.Add(OdbcType.VarChar, DbType.AnsiString);
        }

        //
        // http://msdn.microsoft.com/en-us/library/cc716729%28v=VS.110%29.aspx
        //
        public static DbType GetDbType(SqlDbType sqlDbType)
        {
            // Types such as Date, Time or DateTime2 are absent and raise this exception.
            if (!_sqlDataTypes.ContainsKey(sqlDbType))
            {
                // The message carries the enum name, e.g. "Date SqlDbType currently not
                // supported."
                throw new ArgumentException(String.Format("{0} SqlDbType currently not supported.", sqlDbType));
            }

            // The key was just checked, so this lookup cannot raise KeyNotFoundException.
            return _sqlDataTypes[sqlDbType];
        }


		// 
		// http://msdn.microsoft.com/en-us/library/system.data.odbc.odbctype.aspx
		//
        public static DbType GetDbType(OdbcType odbcType)
        {
            // The ODBC map lacks entries like Time and VarChar variants not listed, so those
            // throw.
            if (!_odbcDataTypes.ContainsKey(odbcType))
            {
                // Same pattern as the SQL Server overload, e.g. "Time OdbcType currently not
                // supported."
                throw new ArgumentException(String.Format("{0} OdbcType currently not supported.", odbcType));
            }

            return _odbcDataTypes[odbcType];
        }

	}
}
