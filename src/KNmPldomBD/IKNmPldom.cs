/*
 * Declares the COM-visible operations that KNmPldom offers beyond its provider calls: choosing the
 * server endpoint, logging in, and forwarding generic, date, program-path, company and SQL
 * requests, with loosely typed object parameters for COM callers.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmPldomBD
{
    [ComVisible(true)]
    [Guid("E4785859-C27B-4E02-AE69-2ED2D6AE6BEA")]
    public interface IKNmPldom
    {
        void Set_Appserver(String pStServidor, String pStPuerto);
        int ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError);
        int Generic(Object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
