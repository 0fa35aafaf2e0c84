// Host glue for ASP.NET under Mono (not from the first commit): Mono runs WCF operations without
// HttpContext.Current, even with aspNetCompatibilityEnabled, although the request's HttpContext is held
// by the channel's request context. This service behavior (Web.config, behaviorExtensions
// "aspNetHttpContext") sets HttpContext.Current from there around each operation, as ASP.NET
// compatibility mode does under IIS; EvmeRen.Class.ExceptionLogging needs it.
namespace GarvaRix
{
    using System;
    using System.Collections.ObjectModel;
    using System.Reflection;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Configuration;
    using System.ServiceModel.Description;
    using System.ServiceModel.Dispatcher;
    using System.Web;

    public class HttpContextBehaviorElement : BehaviorExtensionElement
    {
        public override Type BehaviorType
        {
            get { return typeof(HttpContextBehavior); }
        }

        protected override object CreateBehavior()
        {
            return new HttpContextBehavior();
        }
    }

    public class HttpContextBehavior : IServiceBehavior, ICallContextInitializer
    {
        const BindingFlags Instance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher channel in serviceHostBase.ChannelDispatchers)
                foreach (EndpointDispatcher endpoint in channel.Endpoints)
                    foreach (DispatchOperation operation in endpoint.DispatchRuntime.Operations)
                        operation.CallContextInitializers.Add(this);
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        /// <summary>
        /// The request context is Mono's HttpRequestContext; its Context holds the ASP.NET HttpContext
        /// as Source.
        /// </summary>
        public object BeforeInvoke(InstanceContext instanceContext, IClientChannel channel, Message message)
        {
            HttpContext previous = HttpContext.Current;
            object request = OperationContext.Current.RequestContext;
            PropertyInfo context = request == null ? null : request.GetType().GetProperty("Context", Instance);
            object info = context == null ? null : context.GetValue(request, null);
            PropertyInfo source = info == null ? null : info.GetType().GetProperty("Source", Instance);
            if (source != null)
                HttpContext.Current = (HttpContext)source.GetValue(info, null);
            return previous;
        }

        public void AfterInvoke(object correlationState)
        {
            HttpContext.Current = (HttpContext)correlationState;
        }
    }
}
