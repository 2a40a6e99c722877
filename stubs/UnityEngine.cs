// Stand-in for the Unity engine: only the members RequipMe and its host use, with plain rules of their own.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// Destroy here only sends OnDestroy to a component at once and removes nothing, where
        /// Unity destroys the object at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj) => (obj as Component)?.SendMessage("OnDestroy");
    }

    public class GameObject : Object
    {
        public readonly Transform transform = new Transform();

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            component.SendMessage("Awake");
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;

        public void SendMessage(string methodName) =>
            GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
    }

    public class MonoBehaviour : Component { }

    public class Transform
    {
        public Vector3 position;
    }

    public static class Debug
    {
        public static void Log(object message) => System.Console.WriteLine(message);
        public static void LogWarning(object message) => System.Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => System.Console.WriteLine("Error: " + message);
    }

    public enum KeyCode
    {
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt
    }

    // The host fills HeldKeys for the frames a key is held; a key held for one frame goes down in it.
    public static class Input
    {
        public static readonly HashSet<KeyCode> HeldKeys = new HashSet<KeyCode>();
        public static bool GetKey(KeyCode key) => HeldKeys.Contains(key);
        /// <summary>
        /// GetKeyDown here stays true in every frame a key is held, unlike Unity, where it is true
        /// only in the frame of the press.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => HeldKeys.Contains(key);
    }

    public static class Mathf
    {
        public static int Max(int a, int b) => a > b ? a : b;
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Quaternion
    {
        public Vector3 eulerAngles;
        public static Quaternion Euler(float x, float y, float z) => new Quaternion { eulerAngles = new Vector3(x, y, z) };
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static int Range(int min, int max) => random.Next(min, max);

        // A point of the cube that fits inside the unit sphere.
        public static Vector3 insideUnitSphere => new Vector3(Next(), Next(), Next()) * 0.57f;

        static float Next() => (float)(random.NextDouble() * 2 - 1);
    }
}
