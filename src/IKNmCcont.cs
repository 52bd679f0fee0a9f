/*
 * COM-visible contract, with a fixed interface GUID, for calls a COM client makes on the
 * application server. It covers setting the two connection values, logging in, a generic call,
 * reading the server date and running data operations. Data travels as untyped object parameters,
 * and errors come back as return codes or out strings.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmCcontBD
{
    [Guid("D6736288-C691-4E68-91F3-A896FBC50F7D"),
    ComVisible(true)]
    public interface IKNmCcont
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int Procesar(object pDataIn, out object pDataOut, out string pStError);
        int Progreso(object pDataIn, out object pDataOut, out string pStError);
        
    }
}
