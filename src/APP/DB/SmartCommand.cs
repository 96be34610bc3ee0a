using System;
using System.Data.SqlClient;

namespace MELDADEX.APP.DB
{
	/// <summary>
	/// Sets the values of the wrapped command's existing parameters: null as a database NULL,
	/// enums as their number.
	/// </summary>
	public class SmartCommand
	{
		private readonly SqlCommand command;

		public SmartCommand(SqlCommand command)
		{
			this.command = command;
		}

		public void SetParamValue(string name, object value)
		{
			command.Parameters[name].Value = value == null ? DBNull.Value : value is Enum ? Convert.ToInt32(value) : value;
		}

		public void SetParamEnumValue(string name, Enum value)
		{
			SetParamValue(name, value);
		}

		public void SetParamNullValue(string name, object value)
		{
			SetParamValue(name, value);
		}
	}
}
