using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

/// <summary>
/// Runs the named stored procedure with its parameters for DeviceAPI and FunciotnClass.IsTokenValid.
/// </summary>
public class DataLayer
{
    private SqlCommand CreateCommand(string procName, SqlParameter[] param)
    {
        SqlCommand cmd = new SqlCommand(procName, new SqlConnection(ConfigurationManager.ConnectionStrings["ConnectionString"].ToString()));
        cmd.CommandType = CommandType.StoredProcedure;
        cmd.Parameters.AddRange(param);
        return cmd;
    }

    /// <summary>Runs the procedure and returns its @result output value.</summary>
    public string ExecuteInsertQuery(string procName, SqlParameter[] param)
    {
        using (SqlCommand cmd = CreateCommand(procName, param))
        {
            cmd.Connection.Open();
            try { cmd.ExecuteNonQuery(); }
            finally { cmd.Connection.Close(); }
            return Convert.ToString(cmd.Parameters["@result"].Value);
        }
    }

    public string ExecuteUpdateQuery(string procName, SqlParameter[] param)
    {
        return ExecuteInsertQuery(procName, param);
    }

    /// <summary>Fills ds with every result set of the procedure.</summary>
    public void ExecuteSelectQueryWithDataSet(string procName, SqlParameter[] param, out DataSet ds)
    {
        ds = new DataSet();
        using (SqlCommand cmd = CreateCommand(procName, param))
        {
            new SqlDataAdapter(cmd).Fill(ds);
        }
    }
}
