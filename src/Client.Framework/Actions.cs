using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using PELDEBEX.ClientLibrary.Log;

namespace PELDEBEX.Client.Framework
{
    /// <summary>
    /// Handlers kept by name. Actions and each module's supported events are raised through one.
    /// </summary>
    public class HandlerRegistry
    {
        private readonly Dictionary<string, EventHandler> m_handlers = new Dictionary<string, EventHandler>();

        public void Register(string name, EventHandler handler)
        {
            lock (m_handlers)
            {
                EventHandler handlers;
                m_handlers.TryGetValue(name, out handlers);
                m_handlers[name] = handlers + handler;
            }
        }

        public void Raise(string name, object sender, System.EventArgs e)
        {
            EventHandler handlers;
            lock (m_handlers)
            {
                m_handlers.TryGetValue(name, out handlers);
            }
            if (handlers != null)
            {
                handlers(sender, e);
            }
        }
    }

    /// <summary>
    /// The program's actions: a module performs one by name, and whoever registered a handler under
    /// that name, such as the server module, does the work.
    /// </summary>
    public static class Actions
    {
        private static readonly HandlerRegistry m_registry = new HandlerRegistry();
        private static readonly ILogger m_logger = LogManager.GetLogger(typeof(Actions).FullName);

        public static void Register(string actionName, EventHandler handler)
        {
            m_registry.Register(actionName, handler);
        }

        public static void PerformAction(string caption, string actionName, object sender, System.EventArgs e)
        {
            m_logger.LogDebug(caption);
            m_registry.Raise(actionName, sender, e);
        }
    }

    /// <summary>
    /// A module whose supported events others subscribe to with Register.
    /// </summary>
    public class ModuleInfo : HandlerRegistry
    {
        public void RaiseSupportedEvent(string eventName, object sender, System.EventArgs e)
        {
            Raise(eventName, sender, e);
        }
    }

    public static class ModuleInfoCollection
    {
        private static readonly ModuleInfo defaultModule = new ModuleInfo();
        public static ModuleInfo DefaultModule
        {
            get
            {
                return defaultModule;
            }
        }
    }
}
