/*
 * Describes an application to update: its ID, its metadata XML address and the assembly that holds
 * its version.
 */
using System;
using System.Reflection;

namespace Galdalor.ToolUpdater.Interface
{
    public interface Updatable
    {
        string ApplicationID { get; }
        Uri ServerXmlUrl { get; }
        Assembly ApplicationAssembly { get; }
    }
}
