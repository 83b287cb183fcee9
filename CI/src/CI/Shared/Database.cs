using System;
using System.Data;
using System.Transactions;
using CI.DAL;

namespace CI.Shared
{
	/// <summary>
	/// Runs a piece of data access on a context. A null connection gives the context its own
	/// connection from the configured connection string; a given one is shared, so calls nested
	/// through db.Connection take part in the caller's work.
	/// </summary>
	public static class Database
	{
		private static CIContext Open(IDbConnection conn)
		{
			return conn == null ? new CIContext() : new CIContext(conn);
		}

		public static T Call<T>(Func<CIContext, T> func, IDbConnection conn)
		{
			using (var db = Open(conn))
				return func(db);
		}

		public static void Call(Action<CIContext> action, IDbConnection conn)
		{
			Call<object>(db => { action(db); return null; }, conn);
		}

		public static T Call<T>(Func<CIContext, T> func)
		{
			return Call(func, null);
		}

		public static void Call(Action<CIContext> action)
		{
			Call(action, null);
		}

		public static T CallWithTransaction<T>(Func<CIContext, T> func, System.Transactions.IsolationLevel isolationLevel, IDbConnection conn)
		{
			var options = new TransactionOptions { IsolationLevel = isolationLevel };
			using (var txn = new TransactionScope(TransactionScopeOption.Required, options))
			{
				T result = Call(func, conn);
				txn.Complete();
				return result;
			}
		}

		public static void CallWithTransaction(Action<CIContext> action, System.Transactions.IsolationLevel isolationLevel, IDbConnection conn)
		{
			CallWithTransaction<object>(db => { action(db); return null; }, isolationLevel, conn);
		}

		public static void CallWithTransaction(Action<CIContext> action, IDbConnection conn)
		{
			CallWithTransaction(action, System.Transactions.IsolationLevel.Serializable, conn);
		}
	}
}
