/*
 * Declares the COM-visible session and custom calls of the proxy; arrays travel as plain objects,
 * which the proxy casts to object arrays.
 */
using System;
using System.Runtime.InteropServices;

namespace AppServerClient
{
    [ComVisibleAttribute(true), GuidAttribute("23F4632D-9826-473C-88E5-03E53B386355")]
    public interface IAppServerProxy
    {
        /// <summary>
        /// Must be called first, followed by ProgramLogin, before any other member.
        /// </summary>
        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);



        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
