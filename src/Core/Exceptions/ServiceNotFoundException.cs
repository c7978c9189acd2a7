using System;

namespace Gml.Launcher.Core.Exceptions;

/// <summary>Thrown when a service a page needs is neither passed in nor registered in Splat.</summary>
public class ServiceNotFoundException(Type serviceType)
    : Exception($"Service {serviceType.FullName} is not registered");
