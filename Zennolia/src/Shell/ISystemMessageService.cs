/*
 * Declares a service that takes arrays of system messages and exposes a SystemMessages list.
 */
using System.Collections.Generic;
using WyrmTale;

namespace Shell
{
    public interface ISystemMessageService : IService
    {
        void HandleSystemMessages (SystemMessage[] messages);

        List<SystemMessage> SystemMessages { get; }
    }
}
