// Stand-in for the engine's job system and Burst compiler: a scheduled job runs its Execute at once on the calling thread, after the job it depends on.
using System;

namespace Unity.Jobs
{
    public interface IJob
    {
        void Execute();
    }

    // Jobs run when scheduled, so a handle is already complete; Complete is the point where the
    // engine would wait for the work.
    public struct JobHandle
    {
        public void Complete()
        {
        }
    }

    public static class IJobExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, JobHandle dependsOn = default) where T : struct, IJob
        {
            dependsOn.Complete();
            jobData.Execute();
            return new JobHandle();
        }
    }
}

namespace Unity.Burst
{
    // Marks a job for native compilation; jobs here run as ordinary managed code.
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Assembly)]
    public sealed class BurstCompileAttribute : Attribute
    {
    }
}
