/*
 * Runs a test AI controller one frame at a time through two schedules and checks the order of the
 * entries in its task log. The patrol schedule aims until its second aim succeeds, then fires,
 * ends and starts again. Setting hit makes GenerateConditions add the Hit condition. Patrol lists
 * Hit as an interrupt, so patrol ends and SelectNewSchedule picks flee.
 */
using System.Collections.Generic;
using Framework.AI.ValveAI;
using UnityEngine;
using Xunit;

public class TestAi : ConditionalAiController
{
    public const int Hit = 1;
    public bool hit;
    public readonly List<string> log = new List<string>();
    Schedule _patrol, _flee;

    void Awake()
    {
        int aims = 0;
        _patrol = new Schedule("patrol");
        _patrol.AddStartTask(() => { aims = 0; log.Add("patrol start"); });
        // The start task resets aims, so after each patrol start the aim task fails once and
        // succeeds on its second call. The log therefore shows two aims before the fire.
        _patrol.AddFewTasks(() => { log.Add("aim"); return ++aims == 2; }, () => { log.Add("fire"); return true; });
        _patrol.AddFinalTask(() => log.Add("patrol end"));
        _patrol.AddInterrupt(Hit);
        _flee = new Schedule("flee");
        _flee.AddStartTask(() => log.Add("flee start"));
        _flee.AddTask(() => { log.Add("run"); return true; });
        _flee.AddFinalTask(() => log.Add("flee end"));
        ActivateSchedule(_patrol);
    }

    public override void GenerateConditions()
    {
        if (hit) _conditions.Add(Hit);
    }

    public override void SelectNewSchedule()
    {
        ActivateSchedule(hit ? _flee : _patrol);
    }

    void Update() { UpdateAI(); }
}

public class FrameworkAiTests
{
    [Fact]
    public void SchedulesRunTheirTasksInTurnAndAnInterruptSwitchesThem()
    {
        FwTest.Boot(() => new GameObject("Enemy", typeof(TestAi)));
        var ai = Host.Find("Enemy").GetComponent<TestAi>();
        for (int i = 0; i < 5; i++) Host.Frame();
        Assert.Equal(new[] { "patrol start", "aim", "aim", "fire", "patrol end", "patrol start" }, ai.log);

        ai.log.Clear();
        ai.hit = true;
        Host.Frame();
        Host.Frame();
        // The interrupt runs patrol's final task before flee starts. Flee then runs its one task
        // and ends, all within the two frames.
        Assert.Equal(new[] { "patrol end", "flee start", "run", "flee end" }, ai.log);
        Assert.Empty(Host.Exceptions);
    }
}
