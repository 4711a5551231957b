/*
 * Exercises the game state framework. Each test builds a scene in code, registers a GameStatesList
 * asset of state definitions, and drives GameStateManager frame by frame through pushes, pops,
 * replacements, scene loads and frame-counted animations. LogState and its subclasses write
 * lifecycle calls into one shared static Log, so assertions can check the order of init, pause,
 * resume and cleanup. Steps is an animation that finishes after a set number of LateUpdate calls
 * and counts its cleanups. This shows the tests when a queued transition is free to complete.
 */
using System;
using System.Collections.Generic;
using Framework.States;
using Framework.Utils;
using UnityEngine;
using Xunit;

/// <summary>
/// Boots a scene built by the test; Startup (a RuntimeInitializeOnLoadMethod) needs a GameStatesList.
/// </summary>
static class FwTest
{
    /// <summary>
    /// The same path is used to register the built scene and as the scenePath of every
    /// SceneObjectReference that Def creates.
    /// </summary>
    public const string Scene = "Assets/Scenes/Test.unity";

    /// <summary>
    /// assets runs after the empty default GameStatesList is registered, so a caller can register
    /// its own list under the same name after it.
    /// </summary>
    public static void Boot(Action build, Action assets = null)
    {
        TestHost.Boot(() =>
        {
            Host.RegisterScene(Scene, build);
            var states = ScriptableObject.CreateInstance<GameStatesListSO>();
            states.startupStateType = StartupStateType.CurrentEditorScene;
            Host.RegisterAsset("GameStatesList", states);
            assets?.Invoke();
        }, Scene);
    }
}

/// <summary>
/// Each entry is the runtime type name plus the event, so subclasses log under their own names.
/// resumedWith stays null until the first OnResume, and then holds the last ReturnData passed in.
/// </summary>
public class LogState : GameState
{
    /// <summary>
    /// Static and shared by every LogState subclass, so it keeps one ordered record across all
    /// states. Boot clears it before each boot, which stops entries from an earlier test from
    /// leaking in.
    /// </summary>
    public static readonly List<string> Log = new List<string>();
    public ReturnData resumedWith;
    public override void OnInit() { Log.Add(GetType().Name + " init"); }
    public override void OnPause() { Log.Add(GetType().Name + " pause"); }
    public override void OnResume(ReturnData data) { resumedWith = data; Log.Add(GetType().Name + " resume"); }
    public override void OnCleanUp() { Log.Add(GetType().Name + " cleanup"); }
}
public class ScriptState : LogState { }
public class PanelState : LogState { }
public class PrefabState : LogState { }

public class FrameworkStatesTests
{
    /// <summary>
    /// With Steps(3), Init sets _left to 3, and three LateUpdate calls bring it to 0, which is when
    /// IsComplete turns true. Init resets the countdown, so a reused instance starts over.
    /// CompleteImmediate jumps straight to done. CleanUp only counts, so tests can assert it ran
    /// exactly once.
    /// </summary>
    class Steps : IGameStateAnimation
    {
        readonly int _frames;
        int _left;
        public int cleanUps;
        public Steps(int frames) { _frames = frames; }
        public bool RunParalleled => false;
        public bool Initialized { get; set; }
        public void Init(GameState state) { Initialized = true; _left = _frames; }
        public bool IsComplete() { return _left <= 0; }
        public void LateUpdate() { _left--; }
        public void CleanUp() { cleanUps++; }
        public void CompleteImmediate() { _left = 0; }
    }

    /// <summary>
    /// The state type is stored by assembly-qualified name. A scene-object state binds to
    /// Canvas/Panel. Prefab copies go under Canvas, which is where the prefab test later finds
    /// "GameState PrefabState".
    /// </summary>
    static GameStateDefinition Def<T>(GameStateContentType content) where T : GameState
    {
        return new GameStateDefinition
        {
            stateScript = new ScriptReference { scriptType = new SerializableSystemType { assemblyQualifiedName = typeof(T).AssemblyQualifiedName } },
            contentType = content,
            autoActivateDeactivate = true,
            sceneObjectRef = new SceneObjectReference { objectPath = "Canvas/Panel", scenePath = FwTest.Scene },
            prefabParentRef = new SceneObjectReference { objectPath = "Canvas", scenePath = FwTest.Scene },
        };
    }

    /// <summary>
    /// Builds Canvas with a Panel that carries PanelState, then registers a list holding the given
    /// definitions in order. After boot, the tests treat the first definition as the active state.
    /// For Prefab definitions, a Popup object made inside Host.PrefabScope becomes the prefab. One
    /// frame runs before the manager is returned.
    /// </summary>
    static GameStateManager Boot(params GameStateDefinition[] defs)
    {
        LogState.Log.Clear();
        FwTest.Boot(() =>
        {
            var canvas = new GameObject("Canvas", typeof(RectTransform));
            new GameObject("Panel", typeof(RectTransform), typeof(PanelState)).transform.SetParent(canvas.transform);
        }, () =>
        {
            var list = ScriptableObject.CreateInstance<GameStatesListSO>();
            list.states.AddRange(defs);
            Host.RegisterAsset("GameStatesList", list);
            // These are the same definition objects already added to the list, so setting
            // contentPrefabRef here also reaches the registered list.
            foreach (var def in defs)
                if (def.contentType == GameStateContentType.Prefab)
                    using (Host.PrefabScope()) def.contentPrefabRef = new PrefabReference { prefab = new GameObject("Popup", typeof(PrefabState)) };
        });
        Host.Frame();
        return GameStateManager.Get;
    }

    [Fact]
    public void StatesArePushedPausedResumedAndReplaced()
    {
        var prefabDef = Def<PrefabState>(GameStateContentType.Prefab);
        prefabDef.pushMethod = GameStatePushMethod.ReplaceLast;
        var mgr = Boot(Def<ScriptState>(GameStateContentType.Script), Def<PanelState>(GameStateContentType.SceneObject), prefabDef);

        // The script-content state lives on the manager's own GameObject. The scene panel stays
        // inactive until its state is pushed.
        var script = (ScriptState)mgr.ActiveState;
        Assert.Same(mgr.gameObject, script.gameObject);
        var panel = Host.Find("Canvas/Panel");
        Assert.False(panel.activeSelf);

        mgr.PushState(typeof(PanelState));
        Host.Frame();
        Assert.True(panel.activeSelf);
        Assert.True(script.Paused);
        // With no animations, the pop takes effect at once. ReturnData takes alternating key/value
        // pairs, here "score"→10 and "won"→true, and also records which state type it came back
        // from.
        mgr.PopState(new ReturnData("score", 10, "won", true));
        Assert.False(panel.activeSelf);
        Assert.Same(script, mgr.ActiveState);
        Assert.Equal(typeof(PanelState), script.resumedWith.ReturnFromStateType);
        Assert.Equal(10, script.resumedWith.GetKey("score"));
        Assert.True((bool)script.resumedWith.GetKey("won"));

        mgr.PushState(typeof(PanelState));
        Host.Frame();
        // A single-argument ReturnData is read through Data rather than by key.
        mgr.PopState(new ReturnData(7));
        Assert.True(script.resumedWith.IsSingleData);
        Assert.Equal(7, script.resumedWith.Data);

        // ReplaceLast comes from the definition. It swaps the only stacked state for the prefab,
        // so the size stays 1 and the ScriptState component is removed from the manager.
        mgr.PushState(typeof(PrefabState));
        Host.Frame();
        Assert.Equal(1, mgr.StackSize);
        Assert.Null(mgr.GetComponent<ScriptState>());
        var copy = Host.Find("Canvas/GameState PrefabState");
        Assert.Same(copy.GetComponent<PrefabState>(), mgr.ActiveState);

        mgr.PushState(typeof(PanelState));
        Host.Frame();
        // The push options override the definition's method. ReplaceAll removes both the prefab
        // and the panel. The copy is destroyed (Unity null-compares it as false) and the panel is
        // deactivated.
        mgr.PushState(typeof(ScriptState), new PushOptions { pushMethod = GameStatePushMethod.ReplaceAll });
        Host.Frame();
        Assert.Equal(1, mgr.StackSize);
        Assert.IsType<ScriptState>(mgr.ActiveState);
        Assert.False(copy);
        Assert.False(panel.activeSelf);
        // Only the first five entries are checked. The panel is cleaned up on pop without a pause,
        // and the script resumes after the panel's cleanup.
        Assert.Equal(new[] { "ScriptState init", "ScriptState pause", "PanelState init", "PanelState cleanup", "ScriptState resume" }, LogState.Log.GetRange(0, 5));
        Assert.Empty(Host.Exceptions);
    }

    /// <summary>
    /// Attaches the given Steps to the panel's enter and exit lists, and optionally an exit to the
    /// script. It then pushes the panel and runs one frame so the enter animation starts, and
    /// returns the live PanelState from the scene.
    /// </summary>
    static (GameStateManager, ScriptState, PanelState) BootAnimated(bool detach, Steps enter, Steps exit, Steps scriptExit = null)
    {
        var panelDef = Def<PanelState>(GameStateContentType.SceneObject);
        panelDef.enterAnimations.Add(enter);
        panelDef.exitAnimations.Add(exit);
        panelDef.detachOnExit = detach;
        var scriptDef = Def<ScriptState>(GameStateContentType.Script);
        if (scriptExit != null) scriptDef.exitAnimations.Add(scriptExit);
        var mgr = Boot(scriptDef, panelDef);
        var script = (ScriptState)mgr.ActiveState;
        mgr.PushState(typeof(PanelState));
        Host.Frame();
        return (mgr, script, Host.Find("Canvas/Panel").GetComponent<PanelState>());
    }

    [Fact]
    public void AnimationsHoldTheQueueAndTheStateBelowResumesAfterTheExit()
    {
        var enter = new Steps(3);
        var exit = new Steps(3);
        var (mgr, script, panel) = BootAnimated(false, enter, exit);
        // While the enter animation runs, PopState returns null. The pop waits in WaitingQueue and
        // the panel stays active.
        Assert.Null(mgr.PopState());
        Assert.Single(mgr.WaitingQueue);
        Assert.Same(panel, mgr.ActiveState);

        // The loop is capped at 10 frames and stops once the queue drains. By then the enter
        // animation is cleaned up once, but the exit is still playing, so the script has not
        // resumed yet.
        for (int i = 0; i < 10 && mgr.WaitingQueue.Count > 0; i++) Host.Frame();
        Assert.Equal(1, enter.cleanUps);
        Assert.Same(panel, mgr.ActiveState);
        Assert.Null(script.resumedWith);

        // The wait lets the exit finish. Only then does the script resume, the exit get cleaned
        // up, and the panel get deactivated.
        Host.Wait(0.2f);
        Assert.Same(script, mgr.ActiveState);
        Assert.NotNull(script.resumedWith);
        Assert.Equal(1, exit.cleanUps);
        Assert.False(panel.gameObject.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void PopAllRunsEachExitOnceAndPopsTheStatesBelowAfterIt()
    {
        var exit = new Steps(3);
        var scriptExit = new Steps(2);
        var (mgr, script, panel) = BootAnimated(false, new Steps(1), exit, scriptExit);
        // The one-frame enter animation finishes here, so PopAll is not held behind it.
        Host.Wait(0.1f);
        // The panel's exit plays first, so the panel stays active right after the call.
        mgr.PopAll();
        Assert.Same(panel, mgr.ActiveState);

        // Both states are gone and each exit was cleaned up once. The script was resumed with the
        // panel's return data before it was popped itself.
        Host.Wait(0.3f);
        Assert.Equal(0, mgr.StackSize);
        Assert.Equal(1, exit.cleanUps);
        Assert.Equal(1, scriptExit.cleanUps);
        Assert.Equal(typeof(PanelState), script.resumedWith.ReturnFromStateType);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void ASynchronousLoadSceneCallsBackOnceTheSceneIsLoaded()
    {
        var mgr = Boot(Def<ScriptState>(GameStateContentType.Script));
        Host.RegisterScene("Assets/Scenes/Other.unity", () => new GameObject("Other"));
        GameObject found = null;
        // The name "Other" resolves to the scene registered at Assets/Scenes/Other.unity. The
        // callback looks up Other, so it only finds it once that scene is loaded.
        mgr.ActiveState.LoadScene("Other", false, () => found = Host.Find("Other"));
        Host.Wait(0.1f);
        Assert.NotNull(found);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void ADetachedExitResumesTheStateBelowAtOnceAndAPushTakesItBack()
    {
        // With detachOnExit, a 30-frame exit runs on its own while the queue moves on. Pushing the
        // same type again right after the pop is accepted.
        var exit = new Steps(30);
        var (mgr, script, panel) = BootAnimated(true, new Steps(3), exit);
        mgr.PopState();
        Assert.NotNull(mgr.PushState(typeof(PanelState)));

        // Runs until only one queued entry is left. The pop has completed and the script resumed
        // at once, while the panel is still active in the detached list running its exit.
        for (int i = 0; i < 10 && mgr.WaitingQueue.Count > 1; i++) Host.Frame();
        Assert.Same(script, mgr.ActiveState);
        Assert.NotNull(script.resumedWith);
        Assert.Contains(panel, mgr.DetachedWithExitAnimationStates);
        Assert.True(panel.gameObject.activeSelf);

        // The queued push brings the panel back: it is active again and leaves the detached list,
        // and the stack holds script and panel.
        Host.Wait(0.5f);
        Assert.Same(panel, mgr.ActiveState);
        Assert.True(panel.gameObject.activeSelf);
        Assert.Empty(mgr.DetachedWithExitAnimationStates);
        Assert.True(exit.cleanUps > 0);
        Assert.Equal(2, mgr.StackSize);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void PushStateOfTGivesATypedViewOrNullWhenTheRepeatIsIgnored()
    {
        var mgr = Boot(Def<ScriptState>(GameStateContentType.Script), Def<PanelState>(GameStateContentType.SceneObject));

        // The typed push returns a GameStateInfo that can take an initialize handler before the
        // state exists. A second push of the same type while the first is pending returns null.
        GameStateInfo<PanelState> info = mgr.PushState<PanelState>();
        PanelState initialized = null;
        info.AddOnInitializeHandler(i => initialized = i.State);
        Assert.Null(mgr.PushState<PanelState>());
        Host.Frame();
        Assert.Same(mgr.ActiveState, info.State);
        Assert.Same(info.State, initialized);
        Assert.True(info.Initialized);
        Assert.Empty(Host.Exceptions);
    }
}
