// Stand-in for the maker's DG.DB.Command: a stored procedure call with its parameters.
// Connection.ExecuteCommand runs it; output parameters are read back with NZParameterString.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace DG.DB
{
	public class Command
	{
		public enum ParameterDirection
		{
			INPUT,
			OUTPUT,
			INPUTOUTPUT,
			RETURNVALUE
		}

		internal string ProcedureName { get; private set; }
		internal List<SqlParameter> Parameters { get; } = new List<SqlParameter>();

		public void SetProcedure(string name, int paramCount = 0)
		{
			ProcedureName = name;
			Parameters.Clear();
			Parameters.Capacity = Math.Max(paramCount, Parameters.Capacity);
		}

		public void AddID(string name, int value)
		{
			Parameters.Add(new SqlParameter(name, SqlDbType.Int) { Value = value });
		}

		public void AddString(string name, string value, int size = 0, ParameterDirection direction = ParameterDirection.INPUT)
		{
			var parameter = new SqlParameter(name, SqlDbType.VarChar) { Value = (object)value ?? DBNull.Value };
			if (size > 0)
				parameter.Size = size;
			else if (direction != ParameterDirection.INPUT)
				parameter.Size = -1;
			switch (direction)
			{
				case ParameterDirection.OUTPUT: parameter.Direction = System.Data.ParameterDirection.Output; break;
				case ParameterDirection.INPUTOUTPUT: parameter.Direction = System.Data.ParameterDirection.InputOutput; break;
				case ParameterDirection.RETURNVALUE: parameter.Direction = System.Data.ParameterDirection.ReturnValue; break;
			}
			Parameters.Add(parameter);
		}

		/// <summary>The parameter's value as text; "" when it is NULL or unknown.</summary>
		public string NZParameterString(string name)
		{
			foreach (var parameter in Parameters)
			{
				if (string.Equals(parameter.ParameterName, name, StringComparison.OrdinalIgnoreCase))
					return parameter.Value == null || parameter.Value is DBNull ? "" : Convert.ToString(parameter.Value);
			}
			return "";
		}
	}
}
