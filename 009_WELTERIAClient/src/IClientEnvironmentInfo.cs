/*
 * Describes a client by its client and machine identifiers, plus a provider that reads, stores and
 * assembles them asynchronously.
 */
using System;
using System.Threading.Tasks;

namespace WELTERIA.Client
{
    public interface IClientEnvironmentInfo
    {
        String ClientId { get; }

        String MachineId { get; }
    }

    public interface IClientEnvironmentInfoProvider
    {
        Task<String> GetMachineIdAsync();

        Task SetMachineIdAsync(String machineId);

        Task<IClientEnvironmentInfo> GetClientEnvironmentInfoAsync();
    }
}
