/*
 * Tests the note lookup and article check of Funciones against the database named in App.config,
 * on rows whose codes start with PRU-. Every test starts from the same rows, rebuilt by the
 * constructor, and reads the JSON answers with Json.NET. The settings tests copy the config file
 * with an edit, load the copy into a fresh AppDomain and run eight lookups there at once on
 * threads. The answers and the connection string then come back to this domain to be checked.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WS_CheckOutPS.Tests
{
    /// <summary>
    /// ConsultaNota and ValidaArticulo on rows of their own (codes PRU-) in App.config's database.
    /// </summary>
    public class clsPruebasNotas
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this runs before each one. The PRU- rows
        /// are deleted first so that rows left by an earlier run or test do not double the
        /// quantities, then inserted again.
        /// </summary>
        public clsPruebasNotas()
        {
            Ejecuta("DELETE FROM tblgralventas WHERE REF_DOC LIKE ?;", "PRU-%");
            Ejecuta("DELETE FROM tblrenventas WHERE REF_DOC LIKE ?;", "PRU-%");
            Ejecuta("DELETE FROM tblcatarticulos WHERE COD1_ART LIKE ?;", "PRU-%");
            Ejecuta("DELETE FROM tblcodarticuloextra WHERE CODART_EXTRA LIKE ?;", "PRU-%");

            // Inserta gives no column list, so each call must pass one value per column of its
            // table, in the table's column order.
            Inserta("tblgralventas", "PRU-F1", new DateTime(2026, 12, 1, 10, 30, 0), "Nota uno", "SUC1", 150.5m);
            Inserta("tblgralventas", "PRU-F2", new DateTime(2026, 12, 2, 9, 0, 0), "Nota dos", "SUC2", 50m);
            Inserta("tblcatarticulos", "PRU-A1", "Articulo uno");
            Inserta("tblcatarticulos", "PRU-A2", "Articulo dos");
            Inserta("tblcatarticulos", "PRU-A3", "Articulo tres");
            // The test for PRU-EXTRA expects the same 4 on PRU-F1 as PRU-A1, through this row.
            Inserta("tblcodarticuloextra", "PRU-EXTRA", "PRU-A1");
            // PRU-A1: two lines on PRU-F1, one partly returned (3 - 1 + 2 = 4).
            Inserta("tblrenventas", "PRU-F1", "PRU-A1", "PZA", 3m, 1m);
            Inserta("tblrenventas", "PRU-F1", "PRU-A1", "PZA", 2m, 0m);
            Inserta("tblrenventas", "PRU-F1", "PRU-A2", "CJA", 1m, 0m);
            // PRU-A3 is sold once and returned once, so its net is 1 - 1 = 0.
            Inserta("tblrenventas", "PRU-F1", "PRU-A3", "PZA", 1m, 1m);
            // PRU-F2 adds 5 more PRU-A1, so across both folios PRU-A1 nets 4 + 5 = 9.
            Inserta("tblrenventas", "PRU-F2", "PRU-A1", "PZA", 5m, 0m);
        }

        static void Ejecuta(string sentencia, params object[] valores)
        {
            // The query result is discarded; the values go in as positional ? parameters, in
            // order.
            new clsBaseDatos().datatableBD(sentencia, valores);
        }

        static void Inserta(string tabla, params object[] valores)
        {
            // There is one placeholder per value: six values give "?, ?, ?, ?, ?, ?". The table
            // name is joined into the text, and here it only comes from the literal names above.
            Ejecuta("INSERT INTO " + tabla + " VALUES (" + string.Join(", ", valores.Select(v => "?")) + ");", valores);
        }

        /// <summary>
        /// Checks a full PRU-F1 answer: the header fields from its tblgralventas row, the date
        /// written in the es-MX culture, the total with two decimals, and each article once with
        /// its net quantity at four decimals.
        /// </summary>
        static void CompruebaNotaUno(string json)
        {
            JObject respuesta = JObject.Parse(json);
            Assert.Equal("0", (string)respuesta["Codigo"]);
            JToken nota = respuesta["Folios"];
            Assert.Equal("PRU-F1", (string)nota["Folio"]);
            Assert.Equal(new DateTime(2026, 12, 1, 10, 30, 0).ToString(new CultureInfo("es-MX")), (string)nota["Fecha"]);
            Assert.Equal("Nota uno", (string)nota["Nota"]);
            Assert.Equal("SUC1", (string)nota["CodigoUsuario"]);
            Assert.Equal("150.50", (string)nota["Total"]);

            // Lines are sorted by code before comparing, so the test does not rely on the order
            // the answer lists them in; the two PRU-A1 lines must come back as one.
            var partidas = nota["Partidas"].OrderBy(p => (string)p["Codigo"])
                .Select(p => p["Codigo"] + "|" + p["Cantidad"] + "|" + p["Unidad"] + "|" + p["Descripcion"]);
            Assert.Equal(new[] { "PRU-A1|4.0000|PZA|Articulo uno", "PRU-A2|1.0000|CJA|Articulo dos", "PRU-A3|0.0000|PZA|Articulo tres" }, partidas);
        }

        [Fact]
        public void ConsultaNotaDevuelveEncabezadoYPartidasNetasDeDevoluciones()
        {
            CompruebaNotaUno(new Funciones().ConsultaNota("{\"Folio\":\"PRU-F1\"}"));

            // A folio with no rows gives code 1 and its message rather than an error.
            JObject desconocida = JObject.Parse(new Funciones().ConsultaNota("{\"Folio\":\"PRU-NO\"}"));
            Assert.Equal("1", (string)desconocida["Codigo"]);
            Assert.Equal("No existen folios", (string)desconocida["Mensaje"]);
        }

        /// <summary>
        /// Mono reads appSettings once per process, so other settings run in another AppDomain with
        /// an edited copy of the tests' config; there ConsultaNota runs on several threads at once,
        /// as concurrent requests do. Returns the answers and the connection string in use.
        /// </summary>
        static string[] ConsultaNotaConAjustes(Func<string, string> edita, out string cadena)
        {
            // The edited config goes to a temp file that the new domain reads as its own; the
            // finally below removes it and unloads the domain even when the call throws.
            string configuracion = Path.GetTempFileName();
            File.WriteAllText(configuracion, edita(File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile)));
            AppDomain dominio = AppDomain.CreateDomain("Ajustes", null, new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = configuracion
            });
            try
            {
                // DoCallBack runs the static method inside the new domain; its results come back
                // only through that domain's data slots.
                dominio.DoCallBack(ConsultaNotaEnDominio);
                cadena = (string)dominio.GetData("cadena");
                return (string[])dominio.GetData("respuestas");
            }
            finally
            {
                AppDomain.Unload(dominio);
                File.Delete(configuracion);
            }
        }

        static void ConsultaNotaEnDominio()
        {
            string[] respuestas = new string[8];
            // Each lambda captures its own i, so each thread writes only its own slot; every
            // thread is joined before the array is stored.
            Thread[] hilos = Enumerable.Range(0, respuestas.Length)
                .Select(i => new Thread(() => respuestas[i] = new Funciones().ConsultaNota("{\"Folio\":\"PRU-F1\"}"))).ToArray();
            foreach (Thread hilo in hilos)
                hilo.Start();
            foreach (Thread hilo in hilos)
                hilo.Join();
            AppDomain.CurrentDomain.SetData("respuestas", respuestas);
            // Storing the connection string read in that domain lets the test prove that the
            // edited setting was the one used.
            AppDomain.CurrentDomain.SetData("cadena", clsBaseDatos.cxnBD);
        }

        [Fact]
        public void ConsultaNotaPorDsnDeOdbcConPeticionesALaVez()
        {
            string cadena;
            // Swaps the configured MySQL string for an ODBC DSN; all eight answers must still pass
            // the same check as the direct lookup.
            string[] respuestas = ConsultaNotaConAjustes(c => c.Replace(ConfigurationManager.AppSettings["connStringMySQL"], "DSN=checkoutps"), out cadena);

            Assert.Equal("DSN=checkoutps", cadena);
            foreach (string respuesta in respuestas)
                CompruebaNotaUno(respuesta);
        }

        /// <summary>
        /// A failure is code 2 with the provider's error, never "No existen folios": a MySql.Data
        /// login that fails, and MSSQL with a usual "Data Source=" string, which must go through
        /// SqlClient (no SQL Server runs here).
        /// </summary>
        [Theory]
        [InlineData("User Id=checkout;", "User Id=nadie;", "Access denied")]
        [InlineData("value=\"MySQL\"", "value=\"MSSQL\"", "SNI")]
        public void ConsultaNotaConFallaDeLaBaseDevuelveCodigoDos(string buscar, string reemplazo, string error)
        {
            string cadena;
            // connStringMSSQL becomes a usual "Data Source=" string that gives up soon, as no server
            // answers.
            string[] respuestas = ConsultaNotaConAjustes(c => c.Replace(buscar, reemplazo)
                .Replace("\"Server=localhost;", "\"Data Source=localhost;Connect Timeout=1;"), out cadena);

            // Every thread's answer must carry code 2 and the expected provider text, for example
            // "Access denied" for the bad MySQL login.
            foreach (string respuesta in respuestas)
            {
                JObject nota = JObject.Parse(respuesta);
                Assert.Equal("2", (string)nota["Codigo"]);
                Assert.Contains(error, (string)nota["Mensaje"]);
            }
        }

        /// <summary>
        /// Expected net quantities: PRU-A1 on both folios gives 4 + 5 = 9; PRU-EXTRA on PRU-F1
        /// counts as PRU-A1 and gives 4; PRU-A3 gives 0 with code 0 and the returned message; an
        /// unknown code gives code 1; a request without Folios gives code 2, with its message left
        /// unchecked.
        /// </summary>
        [Theory]
        [InlineData("{'Folios':[{'Folio':'PRU-F1'},{'Folio':'PRU-F2'}],'Articulo':'PRU-A1'}", "0", 9, "")]
        [InlineData("{'Folios':[{'Folio':'PRU-F1'}],'Articulo':'PRU-EXTRA'}", "0", 4, "")]
        [InlineData("{'Folios':[{'Folio':'PRU-F1'}],'Articulo':'PRU-A3'}", "0", 0, "El artículo fue devuelto por el cliente")]
        [InlineData("{'Folios':[{'Folio':'PRU-F1'}],'Articulo':'PRU-NADA'}", "1", 0, "El artículo no está en ninguno de los folios.")]
        [InlineData("{'Articulo':'PRU-A1'}", "2", 0, null)]
        public void ValidaArticuloDevuelveLoQueQuedaDelArticulo(string json, string codigo, int cantidad, string mensaje)
        {
            JObject respuesta = JObject.Parse(new Funciones().ValidaArticulo(json));

            Assert.Equal(codigo, (string)respuesta["Codigo"]);
            // The quantity key is lower case cantidad and is read as a decimal, so 9 and 9.0000
            // compare equal.
            Assert.Equal(cantidad, (decimal)respuesta["cantidad"]);
            if (mensaje != null)
                Assert.Equal(mensaje, (string)respuesta["Mensaje"]);
        }
    }
}
