/*
 * Contracts for reading database connection settings and server or deployment connection settings,
 * plus two delegate shapes for work run against an XPO UnitOfWork that returns either a reference
 * or a value.
 */
using DevExpress.Xpo;
using System;

namespace AdminStudio.Utilities
{
    public interface IFNConnectionInfo
    {
        string ConnectionString { get; }

        string ADOConnectionString { get; }

        string Server { get; }

        string Database { get; }

        string UserId { get; }

        string Password { get; }

        string ClientWorkstation { get; }

        ConnectionType ConnectionType { get; }

        string NoProviderConnectionString { get; }
    }

    public interface IServerConnectionInfo
    {
        string Name { get; }
        SupportedPluginLite DeploymentType { get; }
        string Server { get; }
        AuthenticationTypes ServerAuthentication { get; }
        Guid DeploymentData { get; }
        string Username { get; }
        string Password { get; }
        string Object { get; }
        bool Optional { get; }

        string ShareDirectory { get; }
        AuthenticationTypes ShareServerAuthentication { get; }
        string ShareUsername { get; }
        string SharePassword { get; }

        string DistributionPoint { get; }
        /// <summary>
        /// Every object already has ToString, so an implementer need not write anything for this
        /// member.
        /// </summary>
        string ToString();
    }

    /// <summary>
    /// The class constraint lets the work return null when it finds nothing.
    /// </summary>
    public delegate T GenericFunctionReturnsAnyType<T>(UnitOfWork session) where T : class;
    /// <summary>
    /// The struct constraint means a result always exists; there is no null to signal that nothing
    /// was found.
    /// </summary>
    public delegate T GenericFunctionReturnsValueType<T>(UnitOfWork session) where T : struct;
}
