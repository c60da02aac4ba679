/*
 * COM interface through which clients reach the WCF bridge in KNmMaper. Set_Appserver must be
 * called first, since it creates the channel that every other method uses.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmMaperBD
{
    /// <summary>
    /// A fixed Guid keeps this interface's COM identity the same across builds.
    /// </summary>
    [ComVisible(true)]
    [Guid("DF10464B-5B34-4892-8A70-9DA6E571CDFC")]
    public interface IKNmMaper
    {
        //guid propio para la interface IKNmMaper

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
