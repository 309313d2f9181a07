/*
 * Value sets used across the program for drug, problem, plan and social-history status; `@new`
 * escapes the C# keyword.
 */
namespace GP2GP
{
    public enum DrugStatus { changed, continued, stopped, transient, @new, current };
    public enum ProblemStatus { Active, Inactive, Chronic, Intermittent, Recurrent, Rule_Out, Ruled_Out, Resolved }
    public enum PlanType { care, treatment, other }
    public enum SocialHistoryType { smoking, alcohol, other }
}
