/*
 * Keeps an ordered list of callbacks with no duplicates, taking zero to three arguments, and
 * invokes them in the order they were registered. Each class pairs a linked list, which fixes the
 * call order, with a dictionary from each delegate to its node. With the dictionary, Add can
 * reject a delegate that is already present and Remove can unlink one without walking the list.
 * Call walks the live list node by node instead of copying it, so callbacks may add or remove
 * entries while it runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace TMPro
{
    public class FastAction
    {
        /// <summary>
        /// Callbacks in registration order; Call walks this list directly.
        /// </summary>
        LinkedList<Action> delegates = new LinkedList<Action>();
        /// <summary>
        /// Maps each registered delegate to its node in the list. Add and Remove change both
        /// collections together, so they always hold the same entries.
        /// </summary>
        Dictionary<Action, LinkedListNode<Action>> lookup = new Dictionary<Action, LinkedListNode<Action>>();

        /// <summary>
        /// A delegate equal by Delegate.Equals (same target and method) to one already registered
        /// is ignored and keeps its old position. A null delegate makes the dictionary lookup throw
        /// ArgumentNullException.
        /// </summary>
        public void Add(Action rhs)
        {
            if (lookup.ContainsKey(rhs))
                return;

            // AddLast returns the new node, and storing it lets Remove unlink it in constant time.
            lookup[rhs] = delegates.AddLast(rhs);
        }

        /// <summary>
        /// Removing a delegate that was never added, or was already removed, does nothing.
        /// </summary>
        public void Remove(Action rhs)
        {
            LinkedListNode<Action> node;
            if (lookup.TryGetValue(rhs, out node))
            {
                lookup.Remove(rhs);
                delegates.Remove(node);
            }
        }

        /// <summary>
        /// An exception thrown by a callback leaves the loop, so the callbacks after it do not run
        /// in that pass.
        /// </summary>
        public void Call()
        {
            var current = delegates.First;
            while (current != null)
            {
                // Next is read again after the callback while its node is still in the list, so a
                // callback removed by it is skipped; a callback that removes its own node goes on
                // with the Next read before it ran.
                var next = current.Next;
                current.Value();
                current = current.List != null ? current.Next : next;
            }
        }
    }

    /// <summary>
    /// Same scheme as the parameterless class, passing one argument to every callback; the two- and
    /// three-argument classes below follow it as well.
    /// </summary>
    public class FastAction<A>
    {
        LinkedList<Action<A>> delegates = new LinkedList<Action<A>>();
        Dictionary<Action<A>, LinkedListNode<Action<A>>> lookup = new Dictionary<Action<A>, LinkedListNode<Action<A>>>();

        public void Add(Action<A> rhs)
        {
            if (lookup.ContainsKey(rhs))
                return;
            lookup[rhs] = delegates.AddLast(rhs);
        }

        public void Remove(Action<A> rhs)
        {
            LinkedListNode<Action<A>> node;
            if (lookup.TryGetValue(rhs, out node))
            {
                lookup.Remove(rhs);
                delegates.Remove(node);
            }
        }
        public void Call(A a)
        {
            var current = delegates.First;
            while (current != null)
            {
                // Example with X, Y and Z registered. If X adds W, W is appended after Z and still
                // runs in this pass. If Y removes X, which has already run, the pass is
                // unaffected.
                var next = current.Next;
                current.Value(a);
                current = current.List != null ? current.Next : next;
            }
        }
    }

    public class FastAction<A, B>
    {
        LinkedList<Action<A, B>> delegates = new LinkedList<Action<A, B>>();
        Dictionary<Action<A, B>, LinkedListNode<Action<A, B>>> lookup = new Dictionary<Action<A, B>, LinkedListNode<Action<A, B>>>();

        public void Add(Action<A, B> rhs)
        {
            if (lookup.ContainsKey(rhs))
                return;

            lookup[rhs] = delegates.AddLast(rhs);
        }

        public void Remove(Action<A, B> rhs)
        {
            LinkedListNode<Action<A, B>> node;
            if (lookup.TryGetValue(rhs, out node))
            {
                lookup.Remove(rhs);
                delegates.Remove(node);
            }
        }

        public void Call(A a, B b)
        {
            var current = delegates.First;
            while (current != null)
            {
                var next = current.Next;
                current.Value(a, b);
                current = current.List != null ? current.Next : next;
            }
        }
    }

    public class FastAction<A, B, C>
    {
        LinkedList<Action<A, B, C>> delegates = new LinkedList<Action<A, B, C>>();
        Dictionary<Action<A, B, C>, LinkedListNode<Action<A, B, C>>> lookup = new Dictionary<Action<A, B, C>, LinkedListNode<Action<A, B, C>>>();

        public void Add(Action<A, B, C> rhs)
        {
            if (lookup.ContainsKey(rhs))
                return;
            lookup[rhs] = delegates.AddLast(rhs);
        }

        public void Remove(Action<A, B, C> rhs)
        {
            LinkedListNode<Action<A, B, C>> node;
            if (lookup.TryGetValue(rhs, out node))
            {
                lookup.Remove(rhs);
                delegates.Remove(node);
            }
        }

        public void Call(A a, B b, C c)
        {
            var current = delegates.First;
            while (current != null)
            {
                var next = current.Next;
                current.Value(a, b, c);
                current = current.List != null ? current.Next : next;
            }
        }
    }
}
