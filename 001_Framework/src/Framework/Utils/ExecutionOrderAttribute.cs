using System;

/// <summary>
/// Orders a script's messages like DefaultExecutionOrder: lower order runs first.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class ExecutionOrderAttribute : Attribute
{
    public int order;

    public ExecutionOrderAttribute(int order)
    {
        this.order = order;
    }
}
