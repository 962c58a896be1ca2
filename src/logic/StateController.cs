using System;
using System.Collections.Generic;

namespace logic
{
    public delegate void VoidFunc();

    /// <summary>
    /// A popup's opener: the incident's argument, a callback, and a text.
    /// </summary>
    public delegate void PopupFunc(int arg, VoidFunc f, string text);

    /// <summary>
    /// Handler lists by number, for the one class of numbers (a State or Incident class) given to
    /// reset. Handlers pushed for another class of numbers are not this platform's: they are
    /// dropped.
    /// </summary>
    public class FuncTable<T> where T : class
    {
        Type _type;
        List<T>[] _funcs = new List<T>[0];

        public void reset(Type type, int count)
        {
            _type = type;
            _funcs = new List<T>[count];
            for (int i = 0; i < count; ++i) {
                _funcs[i] = new List<T>();
            }
        }

        public void push(Type type, int index, T f)
        {
            if (type != _type || index < 0 || index >= _funcs.Length) {
                return;
            }
            _funcs[index].Add(f);
        }

        /// <summary>
        /// The handlers of this number in push order, copied so that handlers may push more.
        /// </summary>
        public T[] get(int index)
        {
            if (index < 0 || index >= _funcs.Length) {
                return new T[0];
            }
            return _funcs[index].ToArray();
        }
    }

    /// <summary>
    /// The state of a scene. reset starts it at ENTRY (1); transit sets the state, then runs the
    /// handlers pushed for it. A handler may transit again: the new state's handlers run at once.
    /// </summary>
    public class StateController
    {
        readonly FuncTable<VoidFunc> _funcs = new FuncTable<VoidFunc>();
        int _currentState;

        public int CurrentState { get { return _currentState; } }

        public void reset(Type stateType, int count)
        {
            _funcs.reset(stateType, count);
            _currentState = count > 1 ? 1 : 0;
        }

        public void pushFuncTransit(Type stateType, int state, VoidFunc f)
        {
            _funcs.push(stateType, state, f);
        }

        public void transit(int state)
        {
            _currentState = state;
            foreach (VoidFunc f in _funcs.get(state)) {
                f();
            }
        }
    }

    /// <summary>
    /// Incidents of a scene (the hero landed, a box opened ...), each with the handlers pushed for
    /// it, called in push order.
    /// </summary>
    public class IncidentControllerBasic
    {
        readonly FuncTable<Action<int>> _funcs = new FuncTable<Action<int>>();

        public void reset(Type incidentType, int count)
        {
            _funcs.reset(incidentType, count);
        }

        public void pushFuncIncident(Type incidentType, int incident, Action<int> f)
        {
            _funcs.push(incidentType, incident, f);
        }

        public void callIncidentFuncs(int incident, int attribute)
        {
            foreach (Action<int> f in _funcs.get(incident)) {
                f(attribute);
            }
        }
    }

    /// <summary>
    /// Popup incidents (Platform.PopupIncident): calling one opens every popup pushed for it, in
    /// push order, with the argument, callback and text.
    /// </summary>
    public class IncidentControllerPopup
    {
        readonly FuncTable<PopupFunc> _funcs = new FuncTable<PopupFunc>();

        public void reset(Type incidentType, int count)
        {
            _funcs.reset(incidentType, count);
        }

        public void pushFuncIncident(Type incidentType, int incident, PopupFunc f)
        {
            _funcs.push(incidentType, incident, f);
        }

        public void callIncidentFuncs(int incident, int arg = 0, VoidFunc f = null, string text = null)
        {
            foreach (PopupFunc popup in _funcs.get(incident)) {
                popup(arg, f, text);
            }
        }
    }
}
