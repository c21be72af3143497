using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace Viper
{
	
	/// <summary>
	/// Summary description for cADO.
	/// </summary>
	public class cADO
	{
		/// <summary>
		/// Connection to the database.
		/// </summary>
		private SqlConnection _conn = null;
		/// <summary>
		/// Command object.
		/// </summary>
		private SqlCommand _cmd = null;

		/// <summary>
		/// Singleton instance, one per thread, so that threads never share the connection and
		/// command.
		/// </summary>
		[ThreadStatic]
		private static cADO _instance = null;
		
		/// <summary>
		/// Class constructor.
		/// Sets default Connection String, Command Timeout, and Command Type.
		/// </summary>
		private cADO()
		{
			// The connection string comes from the "ConStr" entry of the application
			// configuration; a missing entry fails here, on first use of the singleton.
			_conn = new SqlConnection(ConfigurationManager.ConnectionStrings["ConStr"].ConnectionString);
			_cmd = new SqlCommand(string.Empty, _conn);
			_cmd.CommandTimeout = 90;
			// Every command runs as a stored procedure, so CommandText must always be a procedure
			// name.
			_cmd.CommandType = CommandType.StoredProcedure;
		}
		
		/// <summary>
		/// Set the connection string for database.
		/// </summary>
		/// <param name="conStr"></param>
		private void SetConStr(string conStr)
		{
			//Change the connection string if we were sent one.
			if(conStr.Length > 0)
			{	
				// A non-empty string replaces the connection string on this thread's connection and
				// stays in force for its later calls that pass an empty one. This works only while the
				// connection is closed.
				_instance._conn.ConnectionString = conStr;
			}
		}
		
		/// <summary>
		/// Open a database connection.
		/// </summary>
		/// <returns></returns>
		private bool Open()
		{
			//Assume failure.
			bool retVal = false;
			
			//Open a new connection unless the current connection is already open.
			if(_conn.State != ConnectionState.Open)
			{
				try
				{ 
					// Open is skipped when the connection is already open, so a reader left open
					// by ExecuteReader keeps the connection busy for the next caller.
					_conn.Open();
				}
				catch(Exception e)
				{
					throw e;
				}
			}

			//Set the return value.
            retVal = _conn.State == ConnectionState.Open;
			return retVal;
		}
		
		/// <summary>
		/// Close connection to database.
		/// </summary>
		/// <returns></returns>
		private bool Close()
		{
			//Assume failure
			bool retVal = false;
			
			//If the connection is open, get it closed.
			if(_conn.State != ConnectionState.Closed)
			{
				_conn.Close();
			}
			// Reports true only when the connection actually reached the Closed state.
			retVal = _conn.State == ConnectionState.Closed;
			return retVal;
		}
		
		/// <summary>
		/// Adds a parameter to the sql command.
		/// </summary>
		/// <param name="paramName"></param>
		/// <param name="dbType"></param>
		/// <param name="value"></param>
		public void SetParameter(string paramName, SqlDbType dbType, Object value)
		{
			// Parameters pile up on the single shared command until Clear runs, so every query
			// consumes all parameters set since the previous query.
			_cmd.Parameters.Add(CreateParameter(paramName, dbType, value));
		}

		/// <summary>
		/// Adds a parameter to the sql command.
		/// </summary>
		/// <param name="sqlParameter">The parameter to add.</param>
		public void SetParameter(SqlParameter sqlParameter)
		{
			_cmd.Parameters.Add(sqlParameter);
		}
		
		/// <summary>
		/// Clears collection of Sql command parameters.
		/// </summary>
		private void ClearParameters()
		{
			_cmd.Parameters.Clear();
		}

		/// <summary>
		/// Create a Parameter.
		/// </summary>
		/// <param name="paramName"></param>
		/// <param name="dbType"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		private SqlParameter CreateParameter(string paramName, SqlDbType dbType, Object value)
		{
			//Create a parameter and set it equal to the passed in parameter values.
			SqlParameter newParameter = new SqlParameter(paramName, dbType);
			newParameter.Value = value;
			return newParameter;
		}

		/// <summary>
		/// Shared (singleton) reference to the cADO of the calling thread.
		/// </summary>
		public static cADO _Instance
		{
			get 
			{
				// Each thread builds its own instance on first use, and its callers share that
				// connection and command afterwards.
				if (_instance == null)
				{
					_instance = new cADO();
				}
				return _instance;
			}
		}
		
		/// <summary>
		/// Execute non-query stored procedures using parameters that have already been set.
		/// </summary>
		/// <param name="procName"></param>
		/// <returns></returns>
		public int[] ExecProc(string procName)
		{
			// 90 seconds is the default timeout used by every overload that takes none.
			return ExecuteNonQuery(procName, string.Empty, 90);
		}
	
		/// <summary>
		/// Execute non-query stored procedures using parameters that have already been set.
		/// </summary>
		/// <param name="procName"></param>
		/// <param name="conStr"></param>
		/// <returns></returns>
		public int[] ExecProc(string procName, string conStr)
		{
			return ExecuteNonQuery(procName, conStr, 90);
		}
		
		/// <summary>
		/// Execute non-query stored procedures using parameters that have already been set.
		/// </summary>
		/// <param name="procName"></param>
		/// <param name="cmdTimeout"></param>
		/// <returns></returns>
		public int[] ExecProc(string procName, int cmdTimeout)
		{
			return ExecuteNonQuery(procName, string.Empty, cmdTimeout);
		}
	
		/// <summary>
		/// Execute non-query stored procedures using parameters that have already been set.
		/// </summary>
		/// <param name="procName"></param>
		/// <param name="conStr"></param>
		/// <param name="cmdTimeout"></param>
		/// <returns></returns>
		public int[] ExecProc(string procName, string conStr, int cmdTimeout)
		{
			return ExecuteNonQuery(procName, conStr, cmdTimeout);
		}

		/// <summary>
		/// Execute non-query stored procedures using parameter that have already been set.
		/// </summary>
		/// <param name="procName"></param>
		/// <param name="conStr"></param>
		/// <param name="cmdTimeout"></param>
		/// <returns></returns>
		private int[] ExecuteNonQuery(string procName, string conStr, int cmdTimeout)
		{
			//A value of -1 has been put in as an invalid response code and error code
			int[] retVal = {-1,-1};
			//Initialize the connection string.
			SetConStr(conStr);
			
			//Add the return parameter to the sql commmand object.
			_cmd.Parameters.Add("ReturnValue", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
			//Set command's and connection's attributes.
			_cmd.CommandText = procName;
			// Unlike the constructor default, this timeout persists on the shared command for
			// later ExecReader calls, which do not set one.
			_cmd.CommandTimeout = cmdTimeout;
			//The connection must be Opened in order to execute any queries.
			if(Open())
			{
				//Execute query try
				try
				{
					//Execute the query and get the number of rows affected.
					retVal[0] = _cmd.ExecuteNonQuery();
					//Capture the outcome.
					retVal[1] = System.Convert.ToInt32(_cmd.Parameters["ReturnValue"].Value);
				}
				catch(Exception e)
				{
					// Clear closes the connection and drops the parameters so that a failed call
					// leaves nothing behind for the next one.
					Clear();
					throw e;
				}
			}
			//connection failed
			else
			{
				Clear();
				throw new Exception("connection failed");
			}
	
			//All done.
			Clear();
			// Index 0 holds the rows affected and index 1 the procedure's return code; both stay
			// -1 only if execution never completed.
			return retVal;
		}
		
		/// <summary>
		/// Execute stored procedures using parameters that have already been set with a reader object.
		/// </summary>
		/// <param name="procName"></param>
		/// <returns></returns>
		public SqlDataReader ExecReader(string procName)
		{
			return ExecuteReader(procName, string.Empty);
		}
		
		/// <summary>
		/// Execute stored procedures using parameters that have already been set with a reader object.
		/// </summary>
		/// <param name="procName"></param>
		/// <param name="conStr"></param>
		/// <returns></returns>
		public SqlDataReader ExecReader(string procName, string conStr)
		{
			return ExecuteReader(procName, conStr);
		}

		/// <summary>
		/// Execute stored procedure using parameters that have already been set with a reader object.
		/// </summary>
		/// <param name="procName"></param>
		/// <param name="conStr"></param>
		/// <returns></returns>
		private SqlDataReader ExecuteReader(string procName, string conStr)
		{
			//Used for the return value.
			SqlDataReader dataReader = null;
			//Initialize the connection string.
			SetConStr(conStr);
			//Set command's and connection's attributes.
			_cmd.CommandText = procName;

			//The connection must be Opened in order to execute any queries.
			if(Open())
			{
				//Execute query try
				try
				{
					//Capture the return value from the stored procedure.
					dataReader = _cmd.ExecuteReader();
				}
				catch(Exception e)
				{
					//Clean up and rethrow exception.
					Clear(dataReader);
					// On failure the reader is still null, so this amounts to closing the
					// connection and dropping the parameters.
					throw e;
				}
			}//Did not open connection properly.
			else
			{
				//Clean up.
				Clear(dataReader);
				throw new Exception("Did not connect to the database.");
			}

			// The connection and the parameters stay live until the caller passes this reader to
			// Clear(SqlDataReader); skipping that blocks the next query on the shared connection.
			return dataReader;
		}
		
		/// <summary>
		/// Execute stored procedures using parameters that have already been set
		/// with a data table object.
		/// </summary>
		/// <param name="procName"></param>
		/// <param name="tableName"></param>
		/// <returns></returns>
		public DataTable GetDataTable(string procName, string tableName)
		{
			return DataAdapterFill(procName, tableName, string.Empty, 90);
		}

		/// <summary>
		/// Execute stored procedures using parameters that have already been set
		/// with a data table object.
		/// </summary>
		/// <param name="procName"></param>
		/// <param name="tableName"></param>
		/// <param name="conStr"></param>
		/// <returns></returns>
		public DataTable GetDataTable(string procName, string tableName, string conStr)
		{
			return DataAdapterFill(procName, tableName, conStr, 90);
		}
		
		/// <summary>
		/// Execute stored procedures using parameters that have already been set
		/// with a data table object.
		/// </summary>
		/// <param name="procName"></param>
		/// <param name="tableName"></param>
		/// <param name="cmdTimeout"></param>
		/// <returns></returns>
		public DataTable GetDataTable(string procName, string tableName, 
			int cmdTimeout)
		{
			return DataAdapterFill(procName, tableName, string.Empty, cmdTimeout);
		}

		/// <summary>
		/// Execute stored procedures using parameter that have already been set
		/// with a data table object.
		/// </summary>
		/// <param name="procName"></param>
		/// <param name="tableName"></param>
		/// <param name="conStr"></param>
		/// <param name="cmdTimeout"></param>
		/// <returns></returns>
		public DataTable GetDataTable(string procName, string tableName, string conStr, 
			int cmdTimeout)
		{
			return DataAdapterFill(procName, tableName, conStr, cmdTimeout);
		}

		/// <summary>
		/// Execute stored procedure using parameters that have already been set.
		/// </summary>
		/// <param name="procName"></param>
		/// <param name="tableName"></param>
		/// <param name="conStr"></param>
		/// <param name="cmdTimeout"></param>
		/// <returns></returns>
		private DataTable DataAdapterFill(string procName, 
			string tableName, string conStr, int cmdTimeout)
		{
			//Set the default return value of an empty DataTable for error checking.
			DataTable dataTable = new DataTable(tableName);
			//Initialize the connection string.
			SetConStr(conStr);
			//Set command's and connection's attributes.
			_cmd.CommandText = procName;
			_cmd.CommandTimeout = cmdTimeout;

			SqlDataAdapter dataAdapter = new SqlDataAdapter();
			// The adapter reuses the shared command, so this command's parameters and timeout
			// apply to the fill.
			dataAdapter.SelectCommand = _cmd;

			//The connection must be Opened in order to execute any queries.
			if(Open())
			{
				//Execute the query with the given parameters.
				try
				{
					//Fill data table.
					dataAdapter.Fill(dataTable);
				}
				catch(Exception e)
				{
					//Clean up and rethow exception.
					Clear();
					throw e;
				}
			}
			//Did not connect to database.
			else
			{
				//Clean up.
				Clear();
				throw new Exception("Database open failed");
			}

			//Clean up.
			Clear();
			// A procedure that returns no rows yields an empty table named tableName, not null.
			return dataTable;
		}
	
		/// <summary>
		/// Execute stored procedures using parameters that have already been set with a string.
		/// </summary>
		/// <param name="procName"></param>
		/// <returns></returns>
		public string GetStringValue(string procName)
		{
			// A non-string scalar, or no result, gives null rather than an exception.
			return ExecuteScalar(procName, string.Empty, 90) as string;
		}

		/// <summary>
		/// Execute stored procedures using parameters that have already been set with a string.
		/// </summary>
		/// <param name="procName"></param>
		/// <param name="conStr"></param>
		/// <returns></returns>
		public string GetStringValue(string procName, string conStr)
		{
			return ExecuteScalar(procName, conStr, 90) as string;
		}

		/// <summary>
		/// Execute stored procedures using parameters that have already been set with a string.
		/// </summary>
		/// <param name="procName"></param>
		/// <param name="cmdTimeout"></param>
		/// <returns></returns>
		public string GetStringValue(string procName, int cmdTimeout)
		{
			return ExecuteScalar(procName, string.Empty, cmdTimeout) as string;
		}

		/// <summary>
		/// Execute stored procedures using parameters that have already been set with a string.
		/// </summary>
		/// <param name="procName"></param>
		/// <param name="conStr"></param>
		/// <param name="cmdTimeout"></param>
		/// <returns></returns>
		public string GetStringValue(string procName, string conStr, int cmdTimeout)
		{
			return ExecuteScalar(procName, conStr, cmdTimeout) as string;
		}

		/// <summary>
		/// Execute stored procedures using parameters that have already been set with a int.
		/// </summary>
		/// <param name="procName"></param>
		/// <returns></returns>
		public int GetIntValue(string procName)
		{
			// Convert.ToInt32 turns a null scalar into 0, so "no row" cannot be told apart from a
			// value of zero.
			return System.Convert.ToInt32(ExecuteScalar(procName, string.Empty, 90));
		}

		/// <summary>
		/// Execute stored procedures using parameters that have already been set with a int.
		/// </summary>
		/// <param name="procName"></param>
		/// <param name="conStr"></param>
		/// <returns></returns>
		public int GetIntValue(string procName, string conStr)
		{
			return System.Convert.ToInt32(ExecuteScalar(procName, conStr, 90));
		}

		/// <summary>
		/// Execute stored procedures using parameters that have already been set with a int.
		/// </summary>
		/// <param name="procName"></param>
		/// <param name="cmdTimeout"></param>
		/// <returns></returns>
		public int GetIntValue(string procName, int cmdTimeout)
		{
			return System.Convert.ToInt32(ExecuteScalar(procName, string.Empty, cmdTimeout));
		}

		/// <summary>
		/// Execute stored procedures using parameters that have already been set with a int.
		/// </summary>
		/// <param name="procName"></param>
		/// <param name="conStr"></param>
		/// <param name="cmdTimeout"></param>
		/// <returns></returns>
		public int GetIntValue(string procName, string conStr, int cmdTimeout)
		{
			return System.Convert.ToInt32(ExecuteScalar(procName, conStr, cmdTimeout));
		}

		/// <summary>
		/// Execute stored procedures using parameters that have already been set with a byte[].
		/// </summary>
		/// <param name="procName"></param>
		/// <returns></returns>
		public byte[] GetImageValue(string procName)
		{
			// The cast throws when the scalar is not a byte array; a null scalar passes through as
			// null.
			return (byte[])ExecuteScalar(procName, string.Empty, 90);
		}

		/// <summary>
		/// Execute stored procedures using parameters that have already been set with a byte[].
		/// </summary>
		/// <param name="procName"></param>
		/// <param name="conStr"></param>
		/// <returns></returns>
		public byte[] GetImageValue(string procName, string conStr)
		{
			return (byte[])ExecuteScalar(procName, conStr, 90);
		}

		/// <summary>
		/// Execute stored procedures using parameters that have already been set with a byte[].
		/// </summary>
		/// <param name="procName"></param>
		/// <param name="cmdTimeout"></param>
		/// <returns></returns>
		public byte[] GetImageValue(string procName, int cmdTimeout)
		{
			return (byte[])ExecuteScalar(procName, string.Empty, cmdTimeout);
		}

		/// <summary>
		/// Execute stored procedures using parameters that have already been set with a byte[].
		/// </summary>
		/// <param name="procName"></param>
		/// <param name="conStr"></param>
		/// <param name="cmdTimeout"></param>
		/// <returns></returns>
		public byte[] GetImageValue(string procName, string conStr, int cmdTimeout)
		{
			return (byte[])ExecuteScalar(procName, conStr, cmdTimeout);
		}

		/// <summary>
		/// Execute stored procedure using parameters that have already been set.
		/// </summary>
		/// <param name="procName"></param>
		/// <param name="conStr"></param>
		/// <param name="cmdTimeout"></param>
		/// <returns></returns>
		private object ExecuteScalar(string procName, string conStr, int cmdTimeout)
		{
			//Used for the return value.
			Object retVal = null;
			//Initialize the connection string.
			SetConStr(conStr);
			//Set command's and connection's attributes.
			_cmd.CommandText = procName;
			_cmd.CommandTimeout = cmdTimeout;
			//The connection must be Opened in order to execute any queries.
			if(Open())
			{
				//Execute query try
				try
				{
					//Capture the return value from the stored procedure.
					retVal = _cmd.ExecuteScalar();
					// A database NULL is handed on as null, as no result is.
					if(retVal == DBNull.Value)
					{
						retVal = null;
					}
				}
				catch(Exception e)
				{
					//Clean up and rethrow exception.
					Clear();
					throw e;
				}
			}//connection failed
			else
			{
				//Clean up.
				Clear();
				throw new Exception("Database open failed");
			}

			//Clean up.
			Clear();
			return retVal;
		}
		
		/// <summary>
		/// Clean up.
		/// </summary>
		public void Clear()
		{
			if(_conn.State != ConnectionState.Closed)
			{	
				_conn.Close();
			}

			// Clearing the parameters here is what lets the next call start with an empty
			// parameter set.
			_cmd.Parameters.Clear();

		}
		
		/// <summary>
		/// Clean up.
		/// </summary>
		public void Clear(SqlDataReader dataReader)
		{
			//Close the SqlDataReader if not null.
			if(dataReader != null)
			{
				// The reader has to be closed before its connection can be reused.
				dataReader.Close();
			}
			//Clean up.
			Clear();
		}

	}
}
