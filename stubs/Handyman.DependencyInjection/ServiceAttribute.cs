// Stand-in for the Handyman.DependencyInjection library, which no registry serves: the attribute
// that marks a class as a service and the call that registers every marked class of an assembly.
using System;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;

namespace Handyman.DependencyInjection
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ServiceAttribute : Attribute
    {
        public ServiceAttribute(Type serviceType, ServiceLifetime serviceLifetime)
        {
            ServiceType = serviceType;
            ServiceLifetime = serviceLifetime;
        }

        public Type ServiceType { get; }
        public ServiceLifetime ServiceLifetime { get; }
    }

    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddServices(this IServiceCollection services, Assembly assembly)
        {
            foreach (var type in assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract))
            {
                foreach (var attribute in type.GetCustomAttributes<ServiceAttribute>())
                {
                    services.Add(new ServiceDescriptor(attribute.ServiceType, type, attribute.ServiceLifetime));
                }
            }

            return services;
        }
    }
}
