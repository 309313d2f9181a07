/*
 * The three ways a plan can be used: request, appointment or intent.
 */
using GP2GP.Utility;

namespace eDischarge
{
    public enum PlanUse { request, appointment, intent }
}
