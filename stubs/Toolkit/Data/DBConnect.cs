// 作者のライブラリ Toolkit の代役 (stubs/)。本物は入手できないため、呼び出し側から書き起こしたもの。
using System;
using System.Data.Common;

namespace Toolkit.Data
{
	/// <summary>
	/// ADO.NET の接続を開き、SQL の実行とトランザクションを簡単に扱います。
	/// </summary>
	public class DBConnect : IDisposable
	{
		private readonly DbConnection connection;
		private DbTransaction transaction;

		public DBConnect(DbConnection connection)
		{
			this.connection = connection;
			connection.Open();
		}

		/// <summary>
		/// SQL のコマンドを作成します。トランザクション中ならそれに参加します。
		/// </summary>
		public DBCommand Query(string sql)
		{
			DbCommand command = connection.CreateCommand();
			command.CommandText = sql;
			command.Transaction = transaction;
			return new DBCommand(command);
		}

		/// <summary>
		/// トランザクションを開始します。Commit を立てずに Dispose するとロールバックします。
		/// </summary>
		public DBTransaction Begin()
		{
			transaction = connection.BeginTransaction();
			return new DBTransaction(this, transaction);
		}

		public void Dispose()
		{
			connection.Dispose();
		}

		/// <summary>
		/// DBConnect.Query で作られるコマンド。
		/// </summary>
		public class DBCommand : IDisposable
		{
			private readonly DbCommand command;

			internal DBCommand(DbCommand command)
			{
				this.command = command;
			}

			/// <summary>
			/// パラメータを追加します。name が null なら位置 (?) のパラメータになります。
			/// </summary>
			public void AddParameter(string name, object value)
			{
				DbParameter parameter = command.CreateParameter();
				if (name != null)
					parameter.ParameterName = name;
				parameter.Value = value;
				command.Parameters.Add(parameter);
			}

			public void ClearParameters()
			{
				command.Parameters.Clear();
			}

			public int Execute()
			{
				return command.ExecuteNonQuery();
			}

			public DbDataReader ExecuteReader()
			{
				return command.ExecuteReader();
			}

			public void Dispose()
			{
				command.Dispose();
			}
		}

		/// <summary>
		/// DBConnect.Begin で作られるトランザクション。
		/// </summary>
		public class DBTransaction : IDisposable
		{
			private readonly DBConnect owner;
			private readonly DbTransaction transaction;

			internal DBTransaction(DBConnect owner, DbTransaction transaction)
			{
				this.owner = owner;
				this.transaction = transaction;
			}

			/// <summary>
			/// true なら Dispose 時にコミットします。
			/// </summary>
			public bool Commit { get; set; }

			public void Dispose()
			{
				if (Commit)
					transaction.Commit();
				else
					transaction.Rollback();
				transaction.Dispose();
				owner.transaction = null;
			}
		}
	}
}
