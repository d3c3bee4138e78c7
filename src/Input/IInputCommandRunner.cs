/*
 * Declares a runner that executes one command line and reports whether an operation was
 * interrupted.
 */
using System;
using VimNetWork;

namespace VIMNetWork.Input
{
    internal interface IInputCommandRunner
    {
        bool InterruptOperation { get; }

        bool Run(String commandLine);
    }
}
