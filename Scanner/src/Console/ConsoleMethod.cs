/*
 * Describes one console command: a Method value, flags for whether it uses system resources and
 * needs a session check, and an optional callback handler. The three-argument constructor leaves
 * the handler null, and the four-argument one chains to it and then only adds the handler. GetName
 * returns the Method value's ToString.
 */
using System;

namespace Scanner.Console
{
    public struct ConsoleMethod
    {
        private Method _cMethod;
        private bool _usesSystemResources;
        private bool _checkSessionRequired;
        private MethodHandler _handler;
        private byte _maxRoll;

        public bool UsesSystemResources { get { return _usesSystemResources; } }
        public bool CheckSessionRequired { get { return _checkSessionRequired; } }
        public MethodHandler CallbackHandler { get { return _handler; } }
        public byte MaxRoll { get { return _maxRoll; } }

        public ConsoleMethod(Method cmethod, bool usesSystemResources, bool checkSessionRequired)
        {
            _cMethod = cmethod;
            _usesSystemResources = usesSystemResources;
            _checkSessionRequired = checkSessionRequired;
            _handler = null;
            // MaxRoll has no constructor parameter, so every instance reports 6.
            _maxRoll = 6;
        }

        public ConsoleMethod(Method cmethod, bool usesSystemResources, bool checkSessionRequired, MethodHandler callbackHandler)
            : this(cmethod, usesSystemResources, checkSessionRequired)
        {
            _handler = callbackHandler;
        }

        public string GetName()
        {
            return _cMethod.ToString();
        }
    }
}
