// A plain stand-in for the host engine, which is not on these machines and is not rebuilt.
// It holds only the engine members that the library calls, and the GameObject.SendMessage that
// the example and the tests use to do the engine's part: SendMessage("Start") once, then
// SendMessage("Update") once a frame.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// Takes a component off its game object; a SendMessage pass under way is not broken.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is Component component)
            {
                component.gameObject.m_Components.Remove(component);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();

        public GameObject()
        {
        }

        /// <summary>
        /// Creates the component, attaches it to this game object, then calls its Awake.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            m_Components.Add(component);
            Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (var component in m_Components)
            {
                if (component is T found)
                    return found;
            }

            return null;
        }

        /// <summary>
        /// Calls the named method, public or private, without arguments, on each component that
        /// has it. The pass walks a copy of the list, so a component may be destroyed meanwhile.
        /// </summary>
        public void SendMessage(string methodName)
        {
            foreach (var component in m_Components.ToArray())
            {
                Call(component, methodName);
            }
        }

        private static void Call(Component component, string methodName)
        {
            var method = component.GetType().GetMethod(methodName,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            method?.Invoke(component, null);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public static class Time
    {
        private static readonly Stopwatch s_Stopwatch = Stopwatch.StartNew();

        /// <summary>
        /// Real seconds since start-up.
        /// </summary>
        public static float realtimeSinceStartup
        {
            get { return (float)s_Stopwatch.Elapsed.TotalSeconds; }
        }
    }
}
