// A stand-in for Microsoft's SQL Server client provider (SqlParameterCollection): holds the
// stand-in's parameters; a command hands their MySqlConnector parameters to MariaDB.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

namespace SqlServer
{
	public class SqlServerParameterCollection : DbParameterCollection
	{
		private readonly List<SqlServerParameter> _items = new List<SqlServerParameter>();

		internal IEnumerable<SqlServerParameter> Items
		{
			get { return _items; }
		}

		public SqlServerParameter AddWithValue(string parameterName, object value)
		{
			// A null value becomes DBNull.Value here, whereas SqlClient's AddWithValue keeps null
			// and then treats the parameter as not supplied.
			var parameter = new SqlServerParameter(parameterName, value ?? DBNull.Value);
			_items.Add(parameter);
			return parameter;
		}

		public override int Add(object value)
		{
			// Null, and a parameter already held by another collection, are added here without a
			// check, whereas SqlClient throws for both.
			_items.Add((SqlServerParameter)value);
			return _items.Count - 1;
		}

		public override void AddRange(Array values)
		{
			foreach (var value in values)
			{
				Add(value);
			}
		}

		public override void Clear()
		{
			_items.Clear();
		}

		public override bool Contains(object value)
		{
			return _items.Contains(value as SqlServerParameter);
		}

		public override bool Contains(string value)
		{
			return IndexOf(value) >= 0;
		}

		public override void CopyTo(Array array, int index)
		{
			((ICollection)_items).CopyTo(array, index);
		}

		public override int Count
		{
			get { return _items.Count; }
		}

		public override IEnumerator GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		protected override DbParameter GetParameter(int index)
		{
			return _items[index];
		}

		protected override DbParameter GetParameter(string parameterName)
		{
			var index = IndexOf(parameterName);
			if (index < 0)
			{
				throw new IndexOutOfRangeException(parameterName);
			}
			return _items[index];
		}

		public override int IndexOf(object value)
		{
			return _items.IndexOf(value as SqlServerParameter);
		}

		/// <summary>
		/// Names match with or without the leading '@', ignoring case.
		/// </summary>
		public override int IndexOf(string parameterName)
		{
			var name = (parameterName ?? "").TrimStart('@');
			return _items.FindIndex(p => string.Equals((p.ParameterName ?? "").TrimStart('@'), name, StringComparison.OrdinalIgnoreCase));
		}

		public override void Insert(int index, object value)
		{
			_items.Insert(index, (SqlServerParameter)value);
		}

		public override void Remove(object value)
		{
			_items.Remove((SqlServerParameter)value);
		}

		public override void RemoveAt(int index)
		{
			_items.RemoveAt(index);
		}

		public override void RemoveAt(string parameterName)
		{
			RemoveAt(IndexOf(parameterName));
		}

		protected override void SetParameter(int index, DbParameter value)
		{
			_items[index] = (SqlServerParameter)value;
		}

		protected override void SetParameter(string parameterName, DbParameter value)
		{
			SetParameter(IndexOf(parameterName), value);
		}

		public override object SyncRoot
		{
			get { return ((ICollection)_items).SyncRoot; }
		}
	}
}
