/*
 * Gathers native operating-system calls behind one interface. These cover writing process memory
 * and opening a process, creating a thread, setting thread information, debugger queries and a
 * debug break, window lookup, debug output, strong-name verification, and library loading with
 * procedure lookup.
 */
using System;
using System.Threading;

namespace Ozeki.Common
{
  internal interface INativeAPI
  {
    bool WriteProcessMemory(
      IntPtr hProcess,
      IntPtr lpBaseAddress,
      byte[] lpBuffer,
      uint nSize,
      out int lpNumberOfBytesWritten);

    IntPtr OpenProcess(ProcessAccess dwDesiredAccess, bool bInheritHandle, int dwProcessId);

    /// <summary>
    /// The start routine is a managed ThreadStart delegate, which is why System.Threading is
    /// imported.
    /// </summary>
    IntPtr CreateThread(
      IntPtr securityAttributes,
      uint stackSize,
      ThreadStart startFunction,
      IntPtr threadParameter,
      uint creationFlags,
      out uint threadId);

    uint NtSetInformationThread(
      IntPtr threadHandle,
      int threadInformationClass,
      int threadInformation,
      int threadInformationLength);

    void OutputDebugString(string lpOutputString);

    IntPtr FindWindow(string lpClassName, string lpWindowName);

    void DebugBreak();

    bool IsDebuggerPresent();

    bool CheckRemoteDebuggerPresent(IntPtr hProcess, out bool isDebuggerPresent);

    bool StrongNameSignatureVerificationEx(
      string wszFilePath,
      bool fForceVerification,
      out bool pfWasVerified);

    /// <summary>
    /// Returns a module handle of the IntPtr kind that GetProcAddr takes as its first argument.
    /// </summary>
    IntPtr LoadLib(string lpFileName);

    IntPtr GetProcAddr(IntPtr hModule, string procedureName);
  }
}
