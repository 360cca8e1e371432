// Stands in for ServiceStack's service interfaces (ServiceStack.Interfaces): request markers, verbs, routes and the client interfaces.
using System;
using System.Threading.Tasks;

namespace ServiceStack
{
    public interface IReturn { }
    public interface IReturn<T> : IReturn { }
    public interface IReturnVoid : IReturn { }

    public interface IVerb { }
    public interface IGet : IVerb { }
    public interface IPost : IVerb { }
    public interface IPut : IVerb { }
    public interface IDelete : IVerb { }

    /// <summary>A route of a request class; {Name} slots are filled from the request's properties.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RouteAttribute : Attribute
    {
        public RouteAttribute(string path) { Path = path; }
        public string Path { get; set; }
    }

    public interface IServiceClient
    {
        void Send(IReturnVoid request);
        TResponse Send<TResponse>(IReturn<TResponse> request);
        Task SendAsync(IReturnVoid request);
        Task<TResponse> SendAsync<TResponse>(IReturn<TResponse> request);
        TResponse PostFilesWithRequest<TResponse>(object request, UploadFile[] files);
    }

    public interface IJsonServiceClient : IServiceClient { }
}
