/*
 * Caliburn.Micro screen contract extended with a read-only integer Index.
 */
using Caliburn.Micro;
using System;

namespace VALNOTEC.Client
{
    public interface IShellModule:IScreen
    {
        int Index { get; }
    }
}
