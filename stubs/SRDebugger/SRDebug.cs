// Stand-in for SRDebugger: Init notes that the in-game debug panel is not part of this build.
using UnityEngine;

public static class SRDebug
{
    public static void Init()
    {
        Debug.Log("[SRDebugger] Init: no debug panel here");
    }
}
