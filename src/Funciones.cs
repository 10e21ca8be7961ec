/*
 * Implements the service's three operations, each taking and returning JSON as a string. Validar
 * answers with the configured version. ConsultaNota returns one sales note's header and its item
 * lines, with quantities net of returns. ValidaArticulo totals how many units of an article remain
 * across a list of folios. Each operation parses its request into clsFolio or cFolio, makes its
 * own clsBaseDatos, and runs parameterized queries through datatableBD or stringValor. Its
 * response object is filled in a finally block and serialized even after an exception.
 */
using System;
using System.Data;
using System.Configuration;
using System.Data.SqlClient;
using Newtonsoft.Json;
using System.Threading;
using System.Globalization;
using System.Collections.Generic;

namespace WS_CheckOutPS
{
    public class Funciones : IFunciones
    {
        /// <summary>
        /// Reports Codigo "0" and the version from app settings. The try block does no database
        /// work, so the clsBaseDatos constructor reading DataBaseType is the only data-layer code
        /// this runs.
        /// </summary>
        public string Validar()
        {
            clsBaseDatos bd = new clsBaseDatos();
            clsRespuestaValida respuesta = new clsRespuestaValida();

            string error = "";
            bool estado = false;

            try
            {
                estado = true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            finally
            {
                respuesta.Codigo = estado == true ? "0" : "1";
                respuesta.Mensaje = error;
                respuesta.version = ConfigurationSettings.AppSettings["version"].ToString();
            }

            return JsonConvert.SerializeObject(respuesta);

        }

        /// <summary>
        /// Expects JSON like {"Folio":"..."}. It reads the folio's header from tblgralventas, then
        /// its lines from tblrenventas joined to tblcatarticulos. Codigo "0" means found, "1" means
        /// no header, and "2" means an exception.
        /// </summary>
        public  string ConsultaNota(string json)
        {
            string sentencia = "";
            string mensaje = "";
            string codigo = "0";
            // With es-MX on the thread, the later ToString calls on FEC_REG, TOT_DOC and CAN_ART
            // format dates and numbers by that culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("es-MX", false);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("es-MX", false);

            clsBaseDatos bd = new clsBaseDatos();
            DataTable dtConsulta = new DataTable();
            clsNVEncabezado encabezado = new clsNVEncabezado();
            clsRespuestaNV respuesta = new clsRespuestaNV();

            try
            {
                cFolio folio = new cFolio(json: json);

                sentencia = "SELECT REF_DOC, FEC_REG, NOTA, COD_SUCU, TOT_DOC FROM tblgralventas WHERE REF_DOC=?;";
                 
                dtConsulta = bd.datatableBD(sentencia, folio.Folio);

                // When no header matches, the response carries Codigo "1" and an encabezado whose
                // properties are all null.
                if (dtConsulta.Rows.Count > 0)
                {
                    // Each header row overwrites the same encabezado, so if several rows matched,
                    // the last row's values and lines are returned.
                    foreach (DataRow folios in dtConsulta.Rows)
                    {
                        List<clsNVPartidas> partidas = new List<clsNVPartidas>();

                        // For each article, unit and description the query sums CAN_ART - CAN_DEV.
                        // For example, lines of 5 sold with 1 returned and 3 sold with none
                        // returned give 7.
                        sentencia = "SELECT a.COD1_ART, a.COD_UND, SUM(a.CAN_ART - a.CAN_DEV) as CAN_ART, b.DES1_ART FROM tblrenventas as a INNER JOIN tblcatarticulos as b ON a.COD1_ART = b.COD1_ART WHERE a.REF_DOC = ? " +
                                    " group by a.COD1_ART, COD_UND, b.DES1_ART;";

                        DataTable partidasDataTable = bd.datatableBD(sentencia, folios["REF_DOC"].ToString());

                        foreach (DataRow partida in partidasDataTable.Rows)
                        {
                            partidas.Add(new clsNVPartidas { Cantidad = partida["CAN_ART"].ToString(), Codigo = partida["COD1_ART"].ToString(), Descripcion = partida["DES1_ART"].ToString(), Unidad = partida["COD_UND"].ToString() });
                        }

                        encabezado.Folio = folios["REF_DOC"].ToString();
                        encabezado.CodigoUsuario = folios["COD_SUCU"].ToString();
                        encabezado.Fecha = folios["FEC_REG"].ToString();
                        encabezado.Nota = folios["NOTA"].ToString();
                        encabezado.Total = folios["TOT_DOC"].ToString();
                        encabezado.Partidas = partidas;
                    }              
                } else
                {
                    codigo = "1";
                    mensaje = "No existen folios";
                }
            }
            catch (Exception ex)
            {
                codigo = "2";
                mensaje = ex.Message;
            }
            finally
            {
                respuesta.Codigo = codigo;
                respuesta.Mensaje = mensaje;
                respuesta.Folios = encabezado;
            }

            return JsonConvert.SerializeObject(respuesta);
        }

        /// <summary>
        /// Expects JSON like {"Folios":[{"Folio":"..."}],"Articulo":"..."}. cantidad starts at -1
        /// to mark that nothing has been found yet in any folio.
        /// </summary>
        public string ValidaArticulo(string json)
        {
            string codArticulo = "";
            string sentencia = "";
            string mensaje = "";
            string codigo = "0";
            decimal cantidad = -1;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("es-MX", false);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("es-MX", false);

            clsBaseDatos bd = new clsBaseDatos();
            DataTable dtConsulta = new DataTable();
            clsRespuesta respuesta = new clsRespuesta();

            try
            {

                clsFolio folio = new clsFolio(json: json);

                // codigo is reset for each folio, so its final value reflects the last folio
                // processed. mensaje and cantidad carry over between folios.
                foreach (cFolio refdoc in folio.Folios)
                {
                    codigo = "0";
                    // Articulo may be an extra code; this lookup maps it to the main code.
                    // stringValor returns an empty string when nothing matches or the query fails.
                    sentencia = "SELECT COD_ART FROM tblcodarticuloextra WHERE CODART_EXTRA = ?;";

                    codArticulo = bd.stringValor(sentencia, folio.Articulo);

                    if (codArticulo.Length > 0)
                    {
                        sentencia = "SELECT * FROM tblrenventas WHERE REF_DOC = ? AND COD1_ART = ?;";

                        dtConsulta = bd.datatableBD(sentencia, refdoc.Folio, codArticulo);

                        // When the alias's main code is absent from this folio, codigo "1" skips
                        // the quantity step for it.
                        if (dtConsulta.Rows.Count == 0)
                        {
                            codigo = "1";
                            mensaje = "El artículo no está en ninguno de los folios.";
                        }

                    } else
                    {
                        // Without an alias, Articulo is tried as the main code. If the folio lacks
                        // it, codArticulo stays empty and the quantity query finds no rows.
                        sentencia = "SELECT * FROM tblrenventas WHERE REF_DOC = ? AND COD1_ART = ?;";

                        dtConsulta = bd.datatableBD(sentencia, refdoc.Folio, folio.Articulo);

                        if (dtConsulta.Rows.Count > 0)
                        {
                            codArticulo = folio.Articulo;
                        }
                    }

                    if (codigo == "0")
                    {
                        bool noexisteArt = true;
                        // Grouping by unit can give one row per unit. The loop below adds only the
                        // first positive row and then stops.
                        sentencia = "SELECT SUM(a.CAN_ART - a.CAN_DEV) as Cantidad FROM tblrenventas as a WHERE a.REF_DOC = ? AND a.COD1_ART = ? " +
                                        " group by a.COD1_ART, COD_UND;";

                        DataTable partidasDataTable = bd.datatableBD(sentencia, refdoc.Folio, codArticulo);


                        foreach (DataRow partida in partidasDataTable.Rows)
                        {
                            // A positive net first lifts cantidad from -1 to 0 and then adds.
                            // Folios with 2 and 3 net units move it from -1 to 0, then 2, then 5.
                            if (Convert.ToDecimal(partida["Cantidad"].ToString()) > 0)
                            {
                                if (cantidad < 0)
                                {
                                    cantidad = 0;
                                }

                                cantidad = cantidad + Convert.ToDecimal(partida["Cantidad"].ToString());
                                noexisteArt = false;
                                break;
                            }
                            
                            else
                            {
                                // A net of zero or below still marks the article as present. A
                                // zero net with nothing counted yet sets cantidad to 0 with the
                                // "returned" message. A negative net clears mensaje, and the loop
                                // moves on to the next unit row.
                                noexisteArt = false;

                                if (Convert.ToDecimal(partida["Cantidad"].ToString()) == 0)
                                {
                                    if (cantidad < 0)
                                    {
                                        cantidad = 0;
                                        mensaje = "El artículo fue devuelto por el cliente";
                                    }                                    
                                }
                                else
                                {
                                    mensaje = "";
                                }
                            }
                            
                        }

                        // The article is reported absent only when this folio returned no rows and
                        // nothing, not even a zero, was found before. Once cantidad is 0, later
                        // empty folios leave codigo at "0".
                        if (noexisteArt == true && cantidad < 0)
                        {
                            codigo = "1";
                            mensaje = "El artículo no está en ninguno de los folios.";
                        }
                    }              
                }         
            }
            catch (Exception ex)
            {
                codigo = "2";
                mensaje = ex.Message;
            }
            finally
            {

                // A positive total overrides any earlier code and message, even "2" from an
                // exception. A total of zero or less is sent as 0, so the -1 marker never reaches
                // the response.
                if (cantidad > 0)
                {
                    mensaje = "";
                    codigo = "0";
                }
                else
                {
                    cantidad = 0;
                }
                   
               
                respuesta.Codigo = codigo;
                respuesta.Mensaje = mensaje;
                respuesta.cantidad = cantidad;
            }

            return JsonConvert.SerializeObject(respuesta);
        }
    }
}
