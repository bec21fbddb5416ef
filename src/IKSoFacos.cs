/*
 * Declares the COM-visible contract, with a fixed interface GUID, through which COM clients set
 * the server endpoint values, log in and call the remaining service operations; KSoFacos
 * implements it over a WCF channel.
 */
using System;
using System.Runtime.InteropServices;

namespace KSoFacosBD
{
    [ComVisible(true)]

    [Guid("915AC468-839F-4C6C-A39D-9249D2FD4EB5")]
    public interface IKSoFacos  
    {
        
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out String pStError);
    }
    
}
