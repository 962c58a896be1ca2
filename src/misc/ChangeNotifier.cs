using System;
using System.Collections.Generic;

namespace misc
{
    /// <summary>
    /// Listeners of one changing number, told the new value in push order.
    /// </summary>
    public class ChangeNotifier
    {
        readonly List<Action<int>> _funcs = new List<Action<int>>();

        public void push(Action<int> f)
        {
            _funcs.Add(f);
        }

        public void call(int value)
        {
            foreach (Action<int> f in _funcs.ToArray())
            {
                f(value);
            }
        }

        public void clear()
        {
            _funcs.Clear();
        }
    }
}
