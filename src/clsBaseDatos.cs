/*
 * Runs SQL against MySQL or SQL Server, as chosen by the DataBaseType app setting. For MySQL, a
 * connection string starting with "Data" routes every call to MySqlClient methods that open a
 * fresh connection per call. Any other MySQL string goes through ODBC on this instance's
 * connection, and MSSQL uses SqlClient. Statements mark values with ?, which preparaSentencia
 * renames to @p0, @p1 where the provider needs names, while agregaParametros binds the values in
 * the same order. The static tipo and cxnBD are written by every constructor and read by the
 * dispatch tests in ejecuta, datatableBD and stringValor.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Configuration;
using MySql.Data.MySqlClient;
using System.Threading;

namespace WS_CheckOutPS
{
    public class clsBaseDatos
    {
        /// <summary>
        /// Each instance has its own connection objects, so requests, which make their own
        /// instance, do not share one.
        /// </summary>
        private DbConnection conexionMySQL = new System.Data.Odbc.OdbcConnection();
        /// <summary>
        /// Only the source of the connection string for the MySqlClient path; each MySqlClient
        /// method builds its own connection from it.
        /// </summary>
        private MySqlConnection cxnMySQL = new MySqlConnection();
        private System.Data.SqlClient.SqlConnection conexionMSSQL = new System.Data.SqlClient.SqlConnection();
        /// <summary>
        /// Set only when ConexionBD manages to open its connection.
        /// </summary>
        private string sNombreBD;
        /// <summary>
        /// Holds the last statement handed to ejecuta, or to datatableBD and stringValor on their
        /// non-MySqlClient paths. ejecuta and Guarda overwrite it with error text when they fail.
        /// </summary>
        internal string mensaje;
        /// <summary>
        /// Static, so the values from the most recently constructed instance apply to all
        /// instances.
        /// </summary>
        public static string cxnBD = "";
        public static string tipo = "";

        public clsBaseDatos()
        {
            // A DataBaseType other than the two cases leaves every connection without a connection
            // string, and leaves tipo and cxnBD as they were.
            switch(ConfigurationSettings.AppSettings["DataBaseType"].ToString())
            {
                case "MySQL":
                    tipo = "MySQL";
                    cxnBD = ConfigurationSettings.AppSettings["connStringMySQL"].ToString();
                    // A string whose first three characters are "DSN", in any case, goes to the
                    // ODBC connection; anything else goes to the MySqlClient connection.
                    if (cxnBD.Substring(0, 3).ToUpper() == "DSN")
                        conexionMySQL.ConnectionString = cxnBD;
                    else
                        cxnMySQL.ConnectionString = cxnBD;
                    break;
                case "MSSQL":
                    tipo = "MSSQL";
                    conexionMSSQL.ConnectionString = ConfigurationSettings.AppSettings["connStringMSSQL"].ToString();
                    cxnBD = conexionMSSQL.ConnectionString;
                    break;
            }
            
        }

        /// <summary>
        /// Replaces this instance's ODBC connection with one built from the given string, and opens
        /// it once only to read the database name.
        /// </summary>
        public void ConexionBD(string conexion)
        {
            // Conexion a la base de datos
            DbProviderFactory factory = DbProviderFactories.GetFactory("System.Data.Odbc");
            conexionMySQL = factory.CreateConnection();
            conexionMySQL.ConnectionString = conexion;

            try
            {
                conexionMySQL.Open();
                sNombreBD = conexionMySQL.Database.ToString();
                conexionMySQL.Close();
            }
            catch (Exception)
            {
                conexionMySQL.Close();
            }
        }

        /// <summary>
        /// Returns "S" when the configured connection opens and closes, and "N" on any exception.
        /// </summary>
        public string TestConexion()
        {     

            try
            {
                abreConexion();
                cerrarConexion();
            }
            catch (Exception)
            {
                return "N";
            }
            return "S";
        }

        /// <summary>
        /// Opens the connection matching DataBaseType, then polls every 500 ms until its state
        /// reads Open. For MySQL this is the ODBC connection, not the MySqlClient one.
        /// </summary>
        private void abreConexion()
        {
            switch (ConfigurationSettings.AppSettings["DataBaseType"].ToString())
            {
                case "MySQL":
                    conexionMySQL.Open();

                    while (conexionMySQL.State != ConnectionState.Open)
                    {
                        Thread.Sleep(500);
                    }
                    break;
                case "MSSQL":
                    conexionMSSQL.Open();

                    while (conexionMSSQL.State != ConnectionState.Open)
                    {
                        Thread.Sleep(500);
                    }
                    break;
            }

           
        }

        /// <summary>
        /// Mirror of abreConexion: closes the connection and polls every 500 ms until its state
        /// reads Closed.
        /// </summary>
        private void cerrarConexion()
        {
             switch (ConfigurationSettings.AppSettings["DataBaseType"].ToString())
            {
                case "MySQL":
                    conexionMySQL.Close();
                    while (conexionMySQL.State != ConnectionState.Closed)
                    {
                        Thread.Sleep(500);
                    }
                    break;
                case "MSSQL":
                    conexionMSSQL.Close();
                    while (conexionMSSQL.State != ConnectionState.Closed)
                    {
                        Thread.Sleep(500);
                    }
                    break;
             }
        }

        private string preparaSentencia(string sentencia, bool posicional, object[] valores)
        {
            if (posicional || valores == null || valores.Length == 0)
                return sentencia;
            // Split gives one more part than there are markers, so the marker before part i gets
            // index i-1.
            string[] partes = sentencia.Split('?');
            string salida = partes[0];
            for (int i = 1; i < partes.Length; i++)
                salida += "@p" + (i - 1) + partes[i];
            return salida;
        }

        private void agregaParametros(DbCommand command, object[] valores)
        {
            if (valores == null)
                return;
            for (int i = 0; i < valores.Length; i++)
            {
                DbParameter parametro = command.CreateParameter();
                parametro.ParameterName = "@p" + i;
                // A null value is sent as DBNull, so every marker still has a bound parameter.
                parametro.Value = valores[i] ?? DBNull.Value;
                command.Parameters.Add(parametro);
            }
        }

        /// <summary>
        /// Runs a statement that returns no rows and reports success as true. The text runs as
        /// given, with no parameters. An empty string returns false without touching the database.
        /// </summary>
        public bool ejecuta(string cadena)
        {
            mensaje = cadena;
            bool resultado = false;
            //Ejecutar siempre y cuando el string tenga algun valor
            if (cadena.Length > 0)
            {
                // With DataBaseType MySQL, a connection string starting with "Data" sends the call
                // to the MySqlClient path rather than ODBC; the same test is used by datatableBD and
                // stringValor.
                if (tipo == "MySQL" && cxnBD.Substring(0, 4) == "Data")
                {
                    resultado = Guarda(cadena);
                }
                else
                {

                    DbCommand command = null;

                    switch (ConfigurationSettings.AppSettings["DataBaseType"].ToString())
                    {
                        case "MySQL":
                                command = conexionMySQL.CreateCommand();
                                break;

                        case "MSSQL":
                                command = conexionMSSQL.CreateCommand();
                                break;
                    }

                    command.CommandText = cadena;

                    try
                    {

                        // The connection is open only around this one command, and the finally
                        // block closes it even when execution fails.
                        abreConexion();
                        command.ExecuteNonQuery();
                        resultado = true;

                    }
                    catch (Exception ex)
                    {
                        // On failure, mensaje holds the error, the inner exception and the
                        // statement, for the caller to read.
                        mensaje = ex.Message + " --- " + ex.InnerException + " --- " + cadena;
                        resultado = false;
                    }
                    finally
                    {
                        cerrarConexion();
                    }
                }
            }

            return resultado;
        }

        /// <summary>
        /// Overload without values; the empty array leaves the statement unchanged.
        /// </summary>
        public DataTable datatableBD(string sentencia)
        {
            return datatableBD(sentencia, new object[0]);
        }

        /// <summary>
        /// Returns all rows of a query as a DataTable. Neither path catches exceptions, so provider
        /// errors reach the caller.
        /// </summary>
        public DataTable datatableBD(string sentencia, params object[] valores)
        {
            DataTable resultado;
            if (tipo == "MySQL" && cxnBD.Substring(0, 4) == "Data")
            {
                resultado = DatosDataTableMysql(sentencia, valores);
            }
            else
            {
                mensaje = sentencia;
                DbDataAdapter adapter;
                string stringFactoria = "System.Data.";

                switch (ConfigurationSettings.AppSettings["DataBaseType"].ToString())
                {
                    case "MySQL":
                            stringFactoria += "Odbc";
                            break;
                    case "MSSQL":
                            stringFactoria += "SqlClient";
                            break;
                }

                // The factory is chosen by provider name, ODBC for MySQL and SqlClient for MSSQL,
                // so the command and adapter types match the connection assigned below.
                DbProviderFactory factory = DbProviderFactories.GetFactory(stringFactoria);
                DbCommand comando = factory.CreateCommand();
                comando.CommandText = preparaSentencia(sentencia, tipo == "MySQL", valores);
                agregaParametros(comando, valores);

                switch (ConfigurationSettings.AppSettings["DataBaseType"].ToString())
                { 
                    case "MySQL":
                            comando.Connection = conexionMySQL;
                            break;
                    case "MSSQL":
                            comando.Connection = conexionMSSQL;
                            break;
                }

                adapter = factory.CreateDataAdapter();
                adapter.SelectCommand = comando;
                resultado = new DataTable();
                // Fill opens a closed connection itself and closes it again afterwards, so no
                // abreConexion call is needed here.
                adapter.Fill(resultado);
            }
            return resultado;
        }

        public string stringValor(string sentencia)
        {
            return stringValor(sentencia, new object[0]);
        }

        /// <summary>
        /// Returns the first column of the last row read as a string. When there are no rows or any
        /// error occurs, it returns an empty string, and callers cannot tell these cases apart.
        /// </summary>
        public string stringValor(string sentencia, params object[] valores)
        {
            string salida = "";

            if (tipo == "MySQL" && cxnBD.Substring(0, 4) == "Data")
            {
                salida = stringMy(sentencia, valores);
            }
            else
            {
                mensaje = sentencia;
                DbCommand command = null;

                switch (ConfigurationSettings.AppSettings["DataBaseType"].ToString())
                {
                    case "MySQL":
                        command = conexionMySQL.CreateCommand();
                        break;

                    case "MSSQL":
                        command = conexionMSSQL.CreateCommand();
                        break;

                }

                command.CommandText = preparaSentencia(sentencia, tipo == "MySQL", valores);
                agregaParametros(command, valores);

                try
                {
                    abreConexion();
                    DbDataReader reader = command.ExecuteReader();

                    // Each row overwrites salida, so with several rows the last row's first column
                    // wins. A DBNull value yields an empty string.
                    while (reader.Read())
                    {
                        salida = reader.GetValue(0).ToString();
                    }
                }
                catch (Exception)
                {
                    salida = "";
                }
                finally
                {
                    cerrarConexion();
                }
            }
            return salida;
        }

         private DataTable DatosDataTableMysql(string sentencia, object[] valores)
         {
                DataTable dtDatos = new DataTable();
                try
                {
                    // A new connection is made from the instance's string each call, so parallel
                    // requests on this path do not share one connection.
                    using (MySqlConnection connection = new MySqlConnection(cxnMySQL.ConnectionString))
                    {
                        if (connection.State == ConnectionState.Closed)
                        {
                            connection.Open();
                            while (connection.State != ConnectionState.Open)
                            {
                                Thread.Sleep(500);
                            }
                        }
                        
                        MySqlCommand myCommand = new MySqlCommand(preparaSentencia(sentencia, false, valores), connection);
                        agregaParametros(myCommand, valores);

                        myCommand.CommandType = CommandType.Text;
                        // A CommandTimeout of 0 lets the command wait with no time limit.
                        myCommand.CommandTimeout = 0;
                        MySqlDataReader myReader = myCommand.ExecuteReader();
                        // Load reads the reader to its end before the connection is closed below.
                        dtDatos.Load(myReader);
                        if (connection.State == ConnectionState.Open)
                        {
                            connection.Close();
                            while (connection.State != ConnectionState.Closed)
                            {
                                Thread.Sleep(500);
                            }
                        }
                        connection.Dispose();
                    }
                }
                catch (Exception)
                {
                    throw;
                }
                return dtDatos;
        }

        /// <summary>
        /// MySqlClient counterpart of stringValor's other path: it also returns the last row's
        /// first column and turns any error into an empty string.
        /// </summary>
        private string stringMy(string sentencia, object[] valores)
        {
            string salida = "";
            try
            {
                using (MySqlConnection connection = new MySqlConnection(cxnMySQL.ConnectionString))
                {
                    if (connection.State == ConnectionState.Closed)
                    {
                        connection.Open();
                        while (connection.State != ConnectionState.Open)
                        {
                            Thread.Sleep(500);
                        }
                    }

                    MySqlCommand myCommand = new MySqlCommand(preparaSentencia(sentencia, false, valores), connection);
                    agregaParametros(myCommand, valores);

                    myCommand.CommandType = CommandType.Text;
                    myCommand.CommandTimeout = 0;
                    MySqlDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        salida = myReader.GetValue(0).ToString();
                    }

                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                        while (connection.State != ConnectionState.Closed)
                        {
                            Thread.Sleep(500);
                        }
                    }
                    connection.Dispose();
                }
            }
            catch (Exception)
            {

            }
            return salida;
        }

        /// <summary>
        /// MySqlClient counterpart of ejecuta's other path. It runs the text without parameters and
        /// returns true unless an exception occurs, in which case mensaje receives the error
        /// details.
        /// </summary>
        private bool Guarda(string sentencia)
        {
         bool resultado = false;
                try
                {
                    using (MySqlConnection connection = new MySqlConnection(cxnMySQL.ConnectionString))
                    {
                        if (connection.State == ConnectionState.Closed)
                        {
                            connection.Open();
                            while (connection.State != ConnectionState.Open)
                            {
                                Thread.Sleep(500);
                            }
                        }
                        MySqlCommand myCommand = new MySqlCommand(sentencia, connection);
                        myCommand.CommandType = CommandType.Text;
                        // ExecuteReader runs the statement and the reader is never read, so
                        // success only means execution did not throw.
                        MySqlDataReader myReader = myCommand.ExecuteReader();

                        if (connection.State == ConnectionState.Open)
                        {
                            connection.Close();
                            while (connection.State != ConnectionState.Closed)
                            {
                                Thread.Sleep(500);
                            }
                        }
                        // ClearPool empties the connection pool for this connection string, so the
                        // next call opens a new physical connection.
                        MySqlConnection.ClearPool(connection);
                    }
                    resultado = true;
                }
                catch (Exception ex)
                {
                    mensaje = ex.Message + " --- " + ex.InnerException + " --- " + sentencia;
                    resultado = false;
                }
                return resultado;
        }
    }
}
