/*
 * WCF service contract for the three Funciones operations, each exchanging JSON as plain strings.
 */
using System.ServiceModel;

namespace WS_CheckOutPS
{
    [ServiceContract]
    public interface IFunciones
    {    
        [OperationContract]
        string Validar();

        [OperationContract]
        string ConsultaNota(string json);

        [OperationContract]
        string ValidaArticulo(string json);
    }
}
