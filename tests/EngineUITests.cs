using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class EngineUITests
{
    public EngineUITests() => Host.Reset();

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    [Fact]
    public void ACanvasGroupAboveAButtonDecidesWhetherItCanBeTapped()
    {
        var canvas = new GameObject("Canvas");
        var group = canvas.AddComponent<CanvasGroup>();
        var panel = Child(canvas, "Panel");
        var button = Child(panel, "Buy").AddComponent<DCButton>();
        int clicks = 0;
        button.onClick.AddListener(() => clicks++);

        Assert.True(HostConsole.Tap("Canvas/Panel/Buy", out _));
        group.interactable = false;
        Assert.False(HostConsole.Tap("Canvas/Panel/Buy", out var why));
        Assert.Contains("not interactable", why);
        Assert.False(button.IsInteractable());

        var inner = panel.AddComponent<CanvasGroup>();
        inner.ignoreParentGroups = true;
        Assert.True(HostConsole.Tap("Canvas/Panel/Buy", out _));
        inner.blocksRaycasts = false;
        Assert.False(HostConsole.Tap("Canvas/Panel/Buy", out why));
        Assert.Contains("blocksRaycasts", why);
        Assert.Equal(2, clicks);
    }

    class Bomb : MonoBehaviour
    {
        public int booms;
        void OnBoom() => booms++;
    }

    class LogStates : StateMachineBehaviour
    {
        public List<string> log = new List<string>();
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) => log.Add("enter");
        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) => log.Add("exit");
    }

    [Fact]
    public void AnAnimatorTriggerReachesAStateWhoseEventCallsTheMethod()
    {
        var c = new RuntimeAnimatorController();
        var idle = c.AddState("idle", 1f, loop: true);
        var boom = c.AddState("boom", 1f);
        boom.clip.AddEvent(new AnimationEvent { time = 0.5f, functionName = "OnBoom" });
        var states = ScriptableObject.CreateInstance<LogStates>();
        boom.behaviours.Add(states);
        c.AddTransition(idle, boom, "press");
        c.AddTransition(boom, idle);

        var go = new GameObject("Doomsday");
        var screen = go.AddComponent<Bomb>();
        var animator = go.AddComponent<Animator>();
        animator.runtimeAnimatorController = c;

        Host.RunFor(2f);
        Assert.Equal(0, screen.booms);
        animator.SetTrigger("press");
        Host.RunFor(0.3f);
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("boom"));
        Assert.Equal(0, screen.booms);
        Host.RunFor(1f);
        Assert.Equal(1, screen.booms);
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("idle"));
        Assert.Equal(new[] { "enter", "exit" }, states.log);
    }

    class DebugPanel : MonoBehaviour
    {
        public int logins;
        void OnGUI()
        {
            GUILayout.Label("Connected: No");
            if (GUILayout.Button("Login")) logins++;
        }
    }

    [Fact]
    public void TheConsoleTapsAndPrintsWhatAPlayerSees()
    {
        var canvas = new GameObject("Canvas");
        var group = canvas.AddComponent<ToggleGroup>();
        DCToggle Toggle(string name)
        {
            var t = Child(canvas, name).AddComponent<DCToggle>();
            t.group = group;
            return t;
        }
        var shop = Toggle("Shop");
        var boosts = Toggle("Boosts");
        Toggle("Hidden").gameObject.SetActive(false);
        Child(canvas, "Cash").AddComponent<Text>().text = "$10";
        var debug = new GameObject("Debug").AddComponent<DebugPanel>();

        Assert.Equal("tapped Canvas/Shop", HostConsole.Execute("tap Canvas/Shop"));
        Assert.Equal("tapped Canvas/Boosts", HostConsole.Execute("tap Canvas/Boosts"));
        HostConsole.Execute("tap Canvas/Boosts");
        Assert.False(shop.isOn);
        Assert.True(boosts.isOn);                          // the group keeps one toggle on
        Assert.StartsWith("refused", HostConsole.Execute("tap Canvas/Hidden"));
        Assert.Equal("tapped GUI button Login", HostConsole.Execute("tap Login"));
        Assert.Equal(1, debug.logins);

        string screen = HostConsole.Screen();
        Assert.Contains("text Canvas/Cash: $10", screen);
        Assert.Contains("toggle Canvas/Boosts on", screen);
        Assert.Contains("toggle Canvas/Shop off", screen);
        Assert.Contains("gui-button Login", screen);
        Assert.DoesNotContain("Hidden", screen);

        var output = new StringWriter();
        HostConsole.Run(new StringReader("wait 0.1\nquit\n"), output);
        Assert.Contains("bye", output.ToString());
    }
}
