/*
 * Declares the two bool-returning delegate types that console method handlers must match.
 */
using System;
using System.Collections.Generic;

namespace Scanner.Console
{
    public delegate bool ConsoleMethodHandler(List<ConsoleParameter> inputParameters, ref List<ConsoleParameter> outputParameters);

    public delegate bool MethodHandler(int sessionId, bool accessHwAllowed);
}
