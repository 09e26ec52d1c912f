using System;
using System.Runtime.InteropServices;

namespace KNmPretrBD
{
    /// <summary>
    /// COM clients bind to this interface's Guid, so its members and their order must stay stable.
    /// </summary>
    [ComVisible(true)]
    [Guid("8D4488BE-4A9B-42CF-9AD7-41C1D99F3C7B")]
    public interface IKNmPretr
    {
        /// <summary>
        /// Must be called before any other member, since it creates the service channel.
        /// </summary>
        /// <param name="valueA">The server's host and port.</param>
        /// <param name="valueB">The service's name on that server.</param>
        void Set_Appserver(string valueA, string valueB);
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
