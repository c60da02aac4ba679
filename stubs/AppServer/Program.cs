// Stand-in for the application server, which can't be had: a plain host of the IKNmMaperWCF
// contract for Mono, with its state kept in memory. Usage: mono AppServer.exe PORT
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using KNmMaperBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class AppService : IKNmMaperWCF
    {
        // Providers' rows and parameters, shared by all sessions.
        static readonly Dictionary<string, List<object>> rows = new Dictionary<string, List<object>>();
        static readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        string user;
        string company = "";
        readonly List<string> exited = new List<string>();

        void LoggedIn(string operation)
        {
            if (this.user == null)
            {
                throw new FaultException(operation + ": the session has not logged in");
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string name = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            string password = pDataIN != null && pDataIN.Length > 1 ? Convert.ToString(pDataIN[1]) : "";
            if (name == "" || password == "")
            {
                pDataOUT = new object[0];
                pStError = "Login refused: user and password are required";
                return 1;
            }
            this.user = name;
            pDataOUT = new object[] { name };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            LoggedIn("AS_ApplyUpdates");
            lock (rows)
            {
                if (!rows.ContainsKey(ProviderName))
                {
                    rows[ProviderName] = new List<object>();
                }
                rows[ProviderName].AddRange(Delta as object[] ?? new object[] { Delta });
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            LoggedIn("AS_GetRecords");
            object[] result;
            lock (rows)
            {
                if (!rows.ContainsKey(ProviderName))
                {
                    throw new FaultException("AS_GetRecords: unknown provider " + ProviderName);
                }
                List<object> all = rows[ProviderName];
                result = all.Take(Count < 0 ? all.Count : Count).ToArray();
            }
            RecsOut = result.Length;
            return result;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            LoggedIn("AS_DataRequest");
            return Data;
        }

        public object AS_GetProviderNames()
        {
            LoggedIn("AS_GetProviderNames");
            lock (rows)
            {
                return string.Join(",", rows.Keys);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            LoggedIn("AS_GetParams");
            lock (parameters)
            {
                object value;
                parameters.TryGetValue(ProviderName, out value);
                return value;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            LoggedIn("AS_RowRequest");
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            LoggedIn("AS_Execute");
            lock (parameters)
            {
                parameters[ProviderName] = Params;
            }
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            LoggedIn("Generic");
            pDataOUT = new object[] { this.user, this.company, string.Join(",", this.exited) }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            LoggedIn("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            LoggedIn("ActualizarSalidas");
            this.exited.Add(pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            LoggedIn("BuscarPathProgramaArreglo");
            pDataOUT = pArrPrograma.Select(code => (object)string.Format("{0}/{1}?{2}&{3}&{4}", this.company, code, pStParams, pStTipUsua, pStCodUsua)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            LoggedIn("GenerarRMT");
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            LoggedIn("AsignaEmpresa");
            this.company = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            LoggedIn("EjecutarSQL");
            if (pDataIN == null || pDataIN.Length == 0 || Convert.ToString(pDataIN[0]) == "")
            {
                pDataOUT = new object[0];
                pStError = "EjecutarSQL: no statement was given";
                return 0;
            }
            pDataOUT = pDataIN.Skip(1).ToArray();
            pStError = "";
            return pDataOUT.Length;
        }
    }

    /// <summary>
    /// Mono drops the contract's ServiceKnownType(object[]) for synchronous operations; this puts it back.
    /// </summary>
    class KnownArraySerializer : DataContractSerializerOperationBehavior
    {
        public KnownArraySerializer(OperationDescription operation) : base(operation)
        {
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, knownTypes.Concat(new[] { typeof(object[]) }).ToList());
        }
    }

    /// <summary>
    /// Mono masks a thrown fault and sends it without RelatesTo; this sends the exception's message
    /// as a fault that answers the request.
    /// </summary>
    class FaultSender : IErrorHandler, IServiceBehavior
    {
        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            MessageFault messageFault = MessageFault.CreateFault(FaultCode.CreateSenderFaultCode(null), error.Message);
            fault = Message.CreateMessage(version, messageFault, null);
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher dispatcher in serviceHostBase.ChannelDispatchers)
            {
                dispatcher.ErrorHandlers.Add(this);
            }
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }

    class Program
    {
        static void Main(string[] args)
        {
            string address = "net.tcp://localhost:" + args[0] + "/" + typeof(IKNmMaperWCF).Name;
            ServiceHost host = new ServiceHost(typeof(AppService));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKNmMaperWCF), new NetTcpBinding(SecurityMode.None), address);
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownArraySerializer(operation));
            }
            host.Description.Behaviors.Add(new FaultSender());
            host.Open();
            Console.WriteLine("AppServer listening at " + address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
