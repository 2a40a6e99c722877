/*
 * Wraps Unity's Debug console in a per-mod logger that prefixes each message with ModName and
 * writes it only when LogLevel is at least that message's LogLevels value cast to int. Every level
 * method checks this threshold first and then formats the text through Message, so one mutable
 * LogLevel controls all output.
 */
using BepInEx;
using System;
using UnityEngine;
using static soldavex.ModSdk.Logging;

namespace soldavex.ValheimMods
{
    public class Logger
    {
        /// <summary>
        /// A message is written when its level's numeric value is less than or equal to this
        /// number.
        /// </summary>
        public int LogLevel { get; set; }
        public string ModName { get; set; }

        public Logger(int level, string name)
        {
            LogLevel = level;
            ModName = name;
        }

        /// <summary>
        /// Defaults to the Info threshold and the prefix "Mod".
        /// </summary>
        public Logger()
        {
            LogLevel = (int)LogLevels.Info;
            ModName = "Mod";
        }

        public void Trace(string msg)
        {
            if (LogLevel >= (int)LogLevels.Trace)
                UnityEngine.Debug.Log(Message(msg));
        }

        public void Debug(string msg)
        {
            if (LogLevel >= (int)LogLevels.Debug)
                UnityEngine.Debug.Log(Message(msg));
        }

        public void Info(string msg)
        {
            if (LogLevel >= (int)LogLevels.Info)
                UnityEngine.Debug.Log(Message(msg));
        }

        public void Warning(string msg)
        {
            if (LogLevel >= (int)LogLevels.Warning)
                UnityEngine.Debug.LogWarning(Message(msg));
        }

        public void Error(string msg)
        {
            if (LogLevel >= (int)LogLevels.Error)
                UnityEngine.Debug.LogWarning(Message(msg));
        }

        public void Error(Exception e)
        {
            Error(e, false);
        }

        /// <summary>
        /// The stack trace goes out as a second, unprefixed line only when stackTrace is true; e is
        /// dereferenced, so null throws.
        /// </summary>
        public void Error(Exception e, bool stackTrace)
        {
            if (LogLevel >= (int)LogLevels.Error)
            {
                UnityEngine.Debug.LogWarning(Message(e.Message));
                if (stackTrace)
                    UnityEngine.Debug.LogWarning(e.StackTrace);
            }
        }

        /// <summary>
        /// Unlike Error, always writes the stack trace, and both lines are error entries.
        /// </summary>
        public void Critical(Exception e)
        {
            if (LogLevel >= (int)LogLevels.Critical)
            {
                UnityEngine.Debug.LogError(Message(e.Message));
                UnityEngine.Debug.LogError(e.StackTrace);
            }
        }

        private string Message(string msg)
        {
            // Joins with one space, e.g. ModName "Mod" and "ready" give "Mod ready".
            return ModName + " " + msg;
        }
    }
}
