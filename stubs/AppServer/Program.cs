// Stand-in: a plain application server for KAcPaescBD, in place of the real one, which can't be
// had here. It hosts the IKAcPaescWCF contract over net.tcp under Mono, one instance per session,
// and computes each answer from the call's inputs and the session's state; it runs no SQL.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using System.Xml;
using KAcPaescBD.ServiceReference;

namespace AppServer
{
    // Mono sends a plain FaultException's message only with exception details on.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Server : IKAcPaescWCF
    {
        private string user;
        private string company;
        private readonly Dictionary<string, List<object>> providers = new Dictionary<string, List<object>>();

        private void RequireLogin()
        {
            if (user == null)
                throw new FaultException("No login in this session");
        }

        private List<object> Rows(string providerName)
        {
            RequireLogin();
            List<object> rows;
            if (!providers.TryGetValue(providerName, out rows))
                throw new FaultException("Unknown provider " + providerName);
            return rows;
        }

        private static string Item(object[] data, int index)
        {
            return data != null && data.Length > index ? Convert.ToString(data[index]) : "";
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[0];
            if (Item(pDataIN, 0) == "" || Item(pDataIN, 1) == "")
            {
                pStError = "User and password are required";
                return 1;
            }
            user = Item(pDataIN, 0);
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            RequireLogin();
            company = Item(pDataIN, 0);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            RequireLogin();
            pDataOUT = new object[0];
            pStError = "";
            if (Item(pDataIN, 0) == "")
            {
                pStError = "No SQL given";
                return 1;
            }
            pDataOUT = new object[] { company, Item(pDataIN, 0) };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            RequireLogin();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            RequireLogin();
            pDataOUT = pArrPrograma.Select(code => (object)("programas/" + code + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            RequireLogin();
            return pDataIN.Length;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            RequireLogin();
            Console.WriteLine("exit of " + user + ": " + pStCodProg);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            RequireLogin();
            if (!providers.ContainsKey(ProviderName))
                providers[ProviderName] = new List<object>();
            providers[ProviderName].AddRange((object[])Delta);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            var rows = Rows(ProviderName);
            var records = (Count == -1 ? rows : rows.Take(Count)).ToArray();
            RecsOut = records.Length;
            return records;
        }

        public object AS_GetProviderNames()
        {
            RequireLogin();
            return string.Join(",", providers.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Rows(ProviderName).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Rows(ProviderName)[Convert.ToInt32(Row)];
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Rows(ProviderName);
            return Data;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Rows(ProviderName);
            Params = CommandText;
        }
    }

    /// <summary>Mono ignores the contract's ServiceKnownType(object[]); this serializer knows it.</summary>
    public class KnownArrays : DataContractSerializerOperationBehavior
    {
        public KnownArrays(OperationDescription operation) : base(operation) { }

        private static IEnumerable<Type> WithArrays(IList<Type> knownTypes)
        {
            return (knownTypes ?? new Type[0]).Concat(new[] { typeof(object[]) });
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, WithArrays(knownTypes));
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, WithArrays(knownTypes));
        }
    }

    /// <summary>Mono's fault replies lack RelatesTo; this sets it to the request's MessageId.</summary>
    public class FaultReplies : IDispatchMessageInspector, IEndpointBehavior
    {
        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            return request.Headers.MessageId;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            if (reply != null && reply.Headers.RelatesTo == null && correlationState != null)
                reply.Headers.RelatesTo = (UniqueId)correlationState;
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(this);
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }
        public void Validate(ServiceEndpoint endpoint) { }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            var host = new ServiceHost(typeof(Server));
            var endpoint = host.AddServiceEndpoint(typeof(IKAcPaescWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + args[0] + "/IKAcPaescWCF");
            foreach (var operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownArrays(operation));
            }
            endpoint.Behaviors.Add(new FaultReplies());
            host.Open();
            Console.WriteLine("listening on " + endpoint.Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
