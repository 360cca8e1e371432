/*
 * Contract exposing an app's name, version, data path and assembly path as read-only strings.
 */
using System;

namespace Solterix.Outlook
{
    public interface IApp
    {
        string AppName { get; }
        string Version { get; }
        string AppDataPath { get; }
        string AssemblyPath { get; }
    }
}
