using System;
using System.Runtime.InteropServices;

namespace KNmDchgcBD
{
    /// <summary>
    /// COM interface for program login, generic calls, SQL execution and server-side lookups; the
    /// methods take object arguments because COM callers pass variants, and the class casts them to
    /// the object arrays the service expects.
    /// </summary>
    [ComVisible(true)]
    [Guid("FAA77002-EE7C-4464-814B-1E4CC30A3B27")]
  public interface IGatewayService
    {

        /// <summary>
        /// Metodo para inicializar el servidor donde se estan procesando los programas
        /// </summary>
        void Set_Appserver(string pStServidor,string pStPuerto);
        
        /// <summary>
        /// Se emplea para inicializar el programa.
        /// </summary>
        /// <param name="p_data_in">¡Programa, Parámetros, Path!</param>
        /// <param name="p_data_out">Listas que contienen los parámetros empacados</param>
        /// <param name="p_txtError">Indica si al momento de inicializar se presenta algún error</param>
        Int32 ProgramLogin(System.Object p_data_in, out System.Object p_data_out, out string p_txtError);

        
        /// <summary>
        /// Metodo Generico para realizar llamados a metodos del programa.
        /// </summary>
        /// <param name="pDataIN">Arreglo que contiene los datos de entrada necesarios para cargar los datos deseados</param>
        /// <param name="pDataOUT">Los datos acomodados en la lista</param>
        int Generic(object pDataIN, out object pDataOUT);

        /// <summary>
        /// Metodo usado para para obtener un DateTime de acuerdo al servidor
        /// </summary>
        /// <returns>Retorna el DateTime devuelo por el servidor</returns>
        DateTime BuscarFechaServidor();

        /// <summary>
        /// Metodo en el que se cambia el flujo por el cual entraran las entradas del programa
        /// </summary>
        /// <param name="pStCodProg">Recibe Codigo del programa como parámetro</param>
        void ActualizarSalidas(string pStCodProg);

        /// <summary>
        /// Metodo para la busqueda de la ruta de un programa
        /// </summary>
        /// <param name="pArrPrograma">Arreglo que contiene los parametros que retorno inicialmente el login service</param>
        /// <param name="pStParams">Parametros</param>
        /// <param name="pStTipUsua">Tipo de usuario</param>
        /// <param name="pStCodUsua">Codigo del usuario</param>
        /// <param name="pDataOUT">Retorno de la ruta del programa</param>
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        /// <summary>
        /// Metodo para realizar transacciones en los programas
        /// </summary>
        /// <param name="pDataIN">Arreglon que contiene la informacion y la transaccion a ejecutar</param>
        int GenerarRMT(object pDataIN);

        /// <summary>
        /// Metodo para asignar la empresa
        /// </summary>
        /// <param name="pDataIN">Arreglo que contiene la pk de la empresa</param>
        void AsignaEmpresa(object pDataIN);

        /// <summary>
        /// Metodo de uso para realizar SELECT,INSERT,UPDATE,DELETE,CREATE,DROP,ALTER en las BD
        /// </summary>
        /// <param name="pDataIN">Arreglo en el que se ingresa la sentencia y el tipo de comando</param>
        /// <param name="pDataOUT">Retorna datos en caso de ser consulta</param>
        /// <param name="pStError">Retorna el error en caso de no haberse realizado la operación</param>
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
