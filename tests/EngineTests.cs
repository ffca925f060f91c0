using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world: tests that run frames must not run in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class EngineTests
{
    public EngineTests() => Host.Reset();

    class Recorder : MonoBehaviour
    {
        public static List<string> Log = new List<string>();
        void Awake() => Log.Add("Awake");
        void OnEnable() => Log.Add("OnEnable");
        void Start() => Log.Add("Start");
        void Update() => Log.Add("Update");
        void LateUpdate() => Log.Add("LateUpdate");
        void OnDisable() => Log.Add("OnDisable");
        void OnDestroy() => Log.Add("OnDestroy");
    }

    [Fact]
    public void LifecycleRunsInTheEnginesOrder()
    {
        Recorder.Log.Clear();
        var parent = new GameObject("parent");
        parent.SetActive(false);
        var child = new GameObject("child");
        child.transform.SetParent(parent.transform, false);
        var r = child.AddComponent<Recorder>();
        Assert.Empty(Recorder.Log);                       // Awake waits until the object is active in hierarchy
        parent.SetActive(true);
        Host.Step(0.1f);
        r.enabled = false;
        r.enabled = true;
        Object.Destroy(parent);
        Assert.True(r);                                   // still alive until the end of the frame
        Host.Step(0.1f);
        Assert.False(r);
        Assert.True(r == null);
        Assert.Equal(new[] { "Awake", "OnEnable", "Start", "Update", "LateUpdate", "OnDisable", "OnEnable",
                             "Update", "LateUpdate", "OnDisable", "OnDestroy" }, Recorder.Log);
    }

    class Routines : MonoBehaviour
    {
        public List<string> Log = new List<string>();
        public bool Flag;
        public IEnumerator Waits()
        {
            Log.Add("begin");
            yield return null;
            Log.Add("frame");
            yield return new WaitForSeconds(1f);
            Log.Add("seconds");
            yield return new WaitUntil(() => Flag);
            Log.Add("until");
            yield return Nested();
            Log.Add("end");
        }
        IEnumerator Nested() { yield return new WaitForEndOfFrame(); Log.Add("nested"); }
        public IEnumerator Ticker(string tag) { while (true) { Log.Add(tag); yield return null; } }
        void Tick() => Log.Add("invoke");
    }

    [Fact]
    public void CoroutinesWaitAndStopInEachForm()
    {
        var r = new GameObject("r").AddComponent<Routines>();
        r.StartCoroutine(r.Waits());
        Assert.Equal(new[] { "begin" }, r.Log);
        Host.Step(0.1f);
        Assert.Equal("frame", r.Log[^1]);
        Host.RunFor(0.5f);
        Assert.Equal("frame", r.Log[^1]);
        Host.RunFor(0.6f);
        Assert.Equal("seconds", r.Log[^1]);
        r.Flag = true;
        Host.Step(0.1f);
        Assert.Equal(new[] { "begin", "frame", "seconds", "until", "nested", "end" }, r.Log);

        r.Log.Clear();
        var byHandle = r.StartCoroutine(r.Ticker("h"));
        var routine = r.Ticker("e");
        r.StartCoroutine(routine);
        r.StartCoroutine("Ticker", "n");
        r.InvokeRepeating("Tick", 0.05f, 1f);
        Host.Step(0.1f);
        r.StopCoroutine(byHandle);
        r.StopCoroutine(routine);
        r.StopCoroutine("Ticker");
        r.CancelInvoke("Tick");
        Host.Step(2f);
        Assert.Equal(new[] { "h", "e", "n", "invoke", "h", "e", "n" }, r.Log);

        r.StartCoroutine(r.Ticker("x"));
        r.gameObject.SetActive(false);                    // deactivation stops coroutines
        r.gameObject.SetActive(true);
        Host.Step(0.1f);
        Assert.Equal(1, r.Log.FindAll(s => s == "x").Count);
    }

    class Holder : MonoBehaviour
    {
        public GameObject Child;
        public Holder Other;
        public GameObject Outside;
        [SerializeField] List<int> m_values = new List<int>();
        public int[] Numbers;
        int m_private = 7;
        public List<int> Values => m_values;
        public int Private { get => m_private; set => m_private = value; }
    }

    [Fact]
    public void InstantiateCopiesTheTreeAndRemapsReferences()
    {
        var outside = new GameObject("outside");
        var root = new GameObject("root");
        var child = new GameObject("child");
        child.transform.SetParent(root.transform, false);
        child.transform.localPosition = new Vector3(1, 2, 3);
        child.SetActive(false);
        var h = root.AddComponent<Holder>();
        var other = child.AddComponent<Holder>();
        h.Child = child; h.Other = other; h.Outside = outside;
        h.Values.Add(5); h.Numbers = new[] { 1, 2 }; h.Private = 9;

        var copy = Object.Instantiate(h);
        Assert.Equal("root(Clone)", copy.name);
        Assert.NotSame(child, copy.Child);
        Assert.Same(copy.transform.GetChild(0).gameObject, copy.Child);
        Assert.Same(copy.Child.GetComponent<Holder>(), copy.Other);
        Assert.Same(outside, copy.Outside);
        Assert.False(copy.Child.activeSelf);
        Assert.Equal(new Vector3(1, 2, 3), copy.Child.transform.localPosition);
        Assert.Equal(new[] { 5 }, copy.Values);
        Assert.NotSame(h.Values, copy.Values);
        Assert.NotSame(h.Numbers, copy.Numbers);
        Assert.Equal(7, copy.Private);                     // not serialized: the field initializer's value
    }

    [Fact]
    public void PlayerPrefsSurviveARestart()
    {
        string dir = Path.Combine(Path.GetTempPath(), "engine-tests-" + System.Guid.NewGuid());
        Host.DataPath = dir;
        PlayerPrefs.SetInt("MusicSetting", 0);
        PlayerPrefs.SetInt("a\tb\nc", 2);
        Host.Quit();
        Host.Reset();
        Host.DataPath = dir;
        Assert.Equal(0, PlayerPrefs.GetInt("MusicSetting", 1));
        Assert.Equal(2, PlayerPrefs.GetInt("a\tb\nc"));
        Assert.False(PlayerPrefs.HasKey("SoundSetting"));
    }
}
