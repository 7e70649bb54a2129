// Stand-in for GOG Galaxy's GalaxyInstance (plain: no Galaxy client, no network). It keeps what the game
// sets and answers it back; no user is signed in until SignInGalaxy succeeds after Init, and every
// listener gets its callback on a later frame. EngineLoop.Reset signs the user out and clears it all.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Galaxy.Api
{
    public static class GalaxyInstance
    {
        private static IUser _user = new IUser();
        private static IStats _stats;
        private static IFriends _friends = new IFriends();

        internal static bool Initialized;

        // An engine reset (tests) signs the user out and forgets what was set and what was pending.
        static GalaxyInstance()
        {
            EngineLoop.ResetDone += () =>
            {
                _user = new IUser();
                _stats = new IStats();
                _friends = new IFriends();
                GalaxyCallbacks.Clear();
            };
        }

        public static void Init(InitParams initParams)
        {
            Initialized = true;
        }

        public static IUser User()
        {
            return _user;
        }

        public static IStats Stats()
        {
            if (_stats == null)
            {
                _stats = IStats.Load();
            }
            return _stats;
        }

        public static IFriends Friends()
        {
            return _friends;
        }
    }

    public class InitParams
    {
        public InitParams(string clientID, string clientSecret)
        {
        }
    }

    // Callbacks waiting for a later frame: each is delivered on the first frame start after
    // the frame in which it was queued.
    internal static class GalaxyCallbacks
    {
        private struct Pending
        {
            public int Frame;
            public Action Callback;
        }

        private static readonly List<Pending> _pending = new List<Pending>();
        private static int _frame;
        private static bool _subscribed;

        public static void Queue(Action callback)
        {
            _pending.Add(new Pending { Frame = _frame, Callback = callback });
            if (!_subscribed)
            {
                EngineLoop.FrameStarted += OnFrameStarted;
                _subscribed = true;
            }
        }

        public static void Clear()
        {
            _pending.Clear();
        }

        private static void OnFrameStarted()
        {
            _frame++;
            Deliver();
        }

        public static void Deliver()
        {
            List<Pending> due = _pending.FindAll(p => p.Frame < _frame);
            _pending.RemoveAll(p => p.Frame < _frame);
            if (_pending.Count == 0 && _subscribed)
            {
                EngineLoop.FrameStarted -= OnFrameStarted;
                _subscribed = false;
            }
            foreach (Pending pending in due)
            {
                pending.Callback();
            }
        }
    }
}
