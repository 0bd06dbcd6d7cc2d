/*
 * Base for profiling-type options classes that stores the ProfileType a subclass passes in, fixed
 * once set, and satisfies IProfileTypeOptions through it.
 */
using JetBrains.dotTrace.ConsoleProfiler.ProfileOptions.Interafaces;

namespace JetBrains.dotTrace.ConsoleProfiler.ProfileOptions
{
    public abstract class ProfileTypeOptionsBase : IProfileTypeOptions
    {
        protected ProfileTypeOptionsBase(ProfileType type)
        {
            Type = type;
        }

        public ProfileType Type { get; }
    }
}
