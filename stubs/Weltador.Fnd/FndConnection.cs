// Stand-in for the connection and exceptions of the maker's Foundation access provider
// (Weltador.Fnd.AccessProvider), which cannot be had here. It hands every call on to MariaDB in
// sql_mode=ORACLE (through MySqlConnector), which stands in for the WELTADOR Application Server:
// the connection string is the Application Server URL scheme://host:port/database and the
// credentials are MariaDB accounts. Only the members that the uplink's code calls.
using System;
using System.Collections.Generic;
using MySqlConnector;
using Weltador.Fnd.AccessProvider.PLSQL;
using Weltador.Fnd.Data;

namespace Weltador.Fnd.AccessProvider
{
	public class FndException : Exception
	{
		public FndException(string message) : base(message) { }
		public FndException(string message, Exception inner) : base(message, inner) { }
	}

	/// <summary>The server refused the user or one of the user's rights.</summary>
	public class FndSecurityException : FndException
	{
		public FndSecurityException(string message) : base(message) { }
		public FndSecurityException(string message, Exception inner) : base(message, inner) { }
	}

	/// <summary>The server failed to run a statement.</summary>
	public class FndSystemException : FndException
	{
		public FndSystemException(string message, Exception inner) : base(message, inner) { }
	}

	/// <summary>The server could not be reached.</summary>
	public class FndConnectionFailedException : FndSystemException
	{
		public FndConnectionFailedException(string message, Exception inner) : base(message, inner) { }
	}

	/// <summary>The application on the server raised an error (a SIGNAL, SQLSTATE 45000).</summary>
	public class FndApplicationException : FndSystemException
	{
		public FndApplicationException(string message, Exception inner) : base(message, inner) { }
	}

	public class FndConnection
	{
		private string mUser;
		private string mPassword;
		private Dictionary<string, string> mApplicationContext = new Dictionary<string, string>();

		public static bool DedicatedSessionsEnabled { get; set; }

		public FndConnection(bool internalConnection)
		{
		}

		public FndConnection(string connectionString, string user, string password)
		{
			ConnectionString = connectionString;
			SetCredentials(user, password);
		}

		/// <summary>The Application Server URL: scheme://host:port/database.</summary>
		public string ConnectionString { get; set; }
		public bool CatchExceptions { get; set; }
		public bool InteractiveMode { get; set; }
		public string Locale { get; set; }
		/// <summary>Milliseconds; 0 keeps the driver's default.</summary>
		public int ConnectionTimeout { get; set; }

		/// <summary>Entries set as user variables (@name) of the session before each call.</summary>
		public Dictionary<string, string> ApplicationContext
		{
			get { return mApplicationContext; }
		}

		public void SetCredentials(string user, string password)
		{
			mUser = user;
			mPassword = password;
		}

		public FndConnection Clone()
		{
			FndConnection conn = new FndConnection(ConnectionString, mUser, mPassword);
			conn.CatchExceptions = CatchExceptions;
			conn.InteractiveMode = InteractiveMode;
			conn.Locale = Locale;
			conn.ConnectionTimeout = ConnectionTimeout;
			return conn;
		}

		/// <summary>
		/// Calls the database procedure interfaceName.operation with one argument per attribute of the
		/// request row (in) followed by one per attribute of the response row (in out); the response
		/// row takes the values back.
		/// </summary>
		public void Invoke(string interfaceName, string operation, FndDataRow request, FndDataRow response)
		{
			FndPLSQLCommand command = new FndPLSQLCommand(this);
			List<string> args = new List<string>();
			for (int i = 0; i < request.Count; i++)
			{
				command.BindVariables.Add(new FndBindVariable(FndBindVariableDirection.IN, "q" + i, request[i]));
				args.Add(":q" + i);
			}
			for (int i = 0; i < response.Count; i++)
			{
				command.BindVariables.Add(new FndBindVariable(FndBindVariableDirection.INOUT, "r" + i, response[i]));
				args.Add(":r" + i);
			}
			command.CommandText = "BEGIN " + interfaceName + "." + operation + "(" + String.Join(", ", args) + "); END;";
			command.ExecuteNonQuery();
			for (int i = 0; i < response.Count; i++)
				response[response.GetName(i)] = command.BindVariables["r" + i].Value;
		}

		/// <summary>Opens a session for one call, with the application context set.</summary>
		internal MySqlConnection Open()
		{
			Uri uri = new Uri(ConnectionString);
			MySqlConnectionStringBuilder csb = new MySqlConnectionStringBuilder();
			csb.Server = uri.Host;
			csb.Port = (uint)(uri.Port > 0 ? uri.Port : 3306);
			csb.Database = uri.AbsolutePath.Trim('/');
			csb.UserID = mUser;
			csb.Password = mPassword;
			csb.AllowUserVariables = true;
			csb.TreatTinyAsBoolean = false;
			if (ConnectionTimeout > 0)
				csb.ConnectionTimeout = (uint)Math.Max(1, ConnectionTimeout / 1000);
			MySqlConnection conn = new MySqlConnection(csb.ConnectionString);
			try
			{
				conn.Open();
				foreach (KeyValuePair<string, string> entry in mApplicationContext)
				{
					MySqlCommand set = new MySqlCommand("SET @" + entry.Key + " = ?", conn);
					set.Parameters.Add(new MySqlParameter { Value = entry.Value });
					set.ExecuteNonQuery();
				}
			}
			catch (MySqlException e)
			{
				conn.Dispose();
				throw Translate(e);
			}
			return conn;
		}

		internal static FndException Translate(MySqlException e)
		{
			switch (e.ErrorCode)
			{
				case MySqlErrorCode.AccessDenied:
				case MySqlErrorCode.DatabaseAccessDenied:
				case MySqlErrorCode.TableAccessDenied:
					return new FndSecurityException(e.Message, e);
				case MySqlErrorCode.UnableToConnectToHost:
					return new FndConnectionFailedException(e.Message, e);
			}
			if (e.SqlState == "45000")
				return new FndApplicationException(e.Message, e);
			return new FndSystemException(e.Message, e);
		}
	}
}
