using UnityEngine;

/// <summary>
/// The demo scene's start: builds what the scene holds (MainMenu and UsedClass on their objects) and hands the
/// frames over to the host, which reads commands from standard input or the file named as argument.
/// </summary>
public static class DemoStart
{
    public const string ScenePath = "Assets/BrilaBex/Demo/Demo.unity";

    public static void Register()
    {
        Host.RegisterScene(ScenePath, () =>
        {
            new GameObject("MainMenu").AddComponent<MainMenu>();
            new GameObject("UsedClass").AddComponent<UsedClass>();
        });
    }

    public static void Main(string[] args)
    {
        Register();
        Host.Boot(ScenePath);
        Host.Run(args);
    }
}
