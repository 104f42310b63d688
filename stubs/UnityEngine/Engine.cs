// Stand-in for the Unity engine: only the members that src/ calls, and the frame loop that example/ drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class Component
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class Transform : Component
    {
        public Quaternion rotation = new Quaternion(0, 0, 0, 1);
    }

    public class MonoBehaviour : Component
    {
        /// <summary>
        /// Returns nothing in this stub, unlike Unity, whose StartCoroutine returns a Coroutine
        /// object.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) => Engine.Resume(routine);
    }

    public class GameObject
    {
        private readonly List<Component> components = new List<Component>();
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }

        public GameObject(string name) => transform = AddComponent<Transform>();

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            if (component is MonoBehaviour behaviour) Engine.behaviours.Add(behaviour);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        /// <summary>
        /// Only sets the flag in this stub; Update is still called on behaviours of an inactive
        /// object, which Unity does not do.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w) => (this.x, this.y, this.z, this.w) = (x, y, z, w);

        // Angoli in gradi, applicati come in Unity: prima z, poi x, poi y.
        public static Quaternion Euler(float x, float y, float z)
        {
            Quaternion Axis(float degrees, float ax, float ay, float az)
            {
                double half = degrees * Math.PI / 360;
                float s = (float)Math.Sin(half);
                return new Quaternion(ax * s, ay * s, az * s, (float)Math.Cos(half));
            }
            return Axis(y, 0, 1, 0) * Axis(x, 1, 0, 0) * Axis(z, 0, 0, 1);
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class AsyncOperation
    {
        internal Task task;
        public bool isDone => task.IsCompleted;
    }

    public static class Screen
    {
        /// <summary>
        /// Does nothing in this stub, unlike Unity, which changes the player's screen resolution.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) { }
    }

    public static class Application
    {
        internal static bool quitting;
        /// <summary>
        /// Only sets a flag that stops Engine.Run, unlike Unity, which closes the running player.
        /// </summary>
        public static void Quit() => quitting = true;
        /// <summary>
        /// Prints the URL instead of opening it in a browser as Unity does.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL " + url);
    }

    public static class Debug
    {
        public static void LogException(Exception exception) => Console.WriteLine(exception.GetType().Name + ": " + exception.Message);
    }

    // Il ciclo dei frame di Unity: Awake e Start in ordine, poi a ogni frame Update e le coroutine pronte.
    public static class Engine
    {
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<(IEnumerator routine, Func<bool> due)> waiting = new List<(IEnumerator, Func<bool>)>();
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static int started;

        // Una scena nuova: nessun oggetto, nessuna coroutine, nessun Quit.
        public static void Reset()
        {
            behaviours.Clear();
            waiting.Clear();
            started = 0;
            Application.quitting = false;
        }

        // Esegue i frame finché resta una coroutine; false quando l'applicazione è uscita.
        public static bool Run()
        {
            for (int i = started; i < behaviours.Count; i++) Call(behaviours[i], "Awake");
            while (started < behaviours.Count) Call(behaviours[started++], "Start");
            while (waiting.Count > 0 && !Application.quitting)
            {
                Thread.Sleep(10);
                foreach (MonoBehaviour behaviour in behaviours.ToArray()) Call(behaviour, "Update");
                foreach (var item in waiting.ToArray())
                {
                    if (!item.due()) continue;
                    waiting.Remove(item);
                    Resume(item.routine);
                }
            }
            return !Application.quitting;
        }

        internal static void Resume(IEnumerator routine)
        {
            try
            {
                if (!routine.MoveNext()) return;
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
                return;
            }
            TimeSpan until = clock.Elapsed + TimeSpan.FromSeconds((routine.Current as WaitForSeconds)?.seconds ?? 0);
            AsyncOperation operation = routine.Current as AsyncOperation;
            waiting.Add((routine, () => clock.Elapsed >= until && (operation == null || operation.isDone)));
        }

        private static void Call(MonoBehaviour behaviour, string method)
        {
            try
            {
                behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException exception)
            {
                Debug.LogException(exception.InnerException);
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
    }

    public class Slider : Component
    {
        public float value;
        public float maxValue;
    }
}
