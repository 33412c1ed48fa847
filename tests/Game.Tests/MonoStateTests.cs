/*
 * Exercises the MonoState components on one inactive host object. Helpers add state elements, each
 * switching a new target object on or off, and a group over them, and fill their private arrays by
 * reflection. Each test then applies or takes a state by index or name and reads back the targets'
 * activeSelf. The host stays inactive until a test switches it on, so Unity holds back its
 * components' Awake and OnEnable until their fields have been set.
 */
using System.Reflection;
using Game.Utils.MonoState;
using Game.Utils.MonoState.Core;
using Game.Utils.MonoState.Elements;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class MonoStateTests
    {
        private readonly GameObject _host;

        public MonoStateTests()
        {
            EngineLoop.Reset();
            _host = new GameObject("States");
            // Kept inactive so the first test's resolution controller wakes only when the test
            // activates the host, after its group and the screen size are set.
            _host.SetActive(false);
        }

        /// <summary>A state element on the host that switches a new object of its own on and off.</summary>
        private MonoStateGameObject Element(params (string Name, bool Active)[] states)
        {
            var element = _host.AddComponent<MonoStateGameObject>();
            element.Target = new GameObject("target");
            // The states array is a private field of the generic base class, so the lookup uses
            // that closed type: reflection with NonPublic on the derived type does not return
            // private fields declared on a base.
            Set(typeof(MonoStateElement<GameObject, MonoStateGameObjectInfo>), element, "states",
                System.Array.ConvertAll(states, state => new MonoStateGameObjectInfo { Name = state.Name, Active = state.Active }));
            return element;
        }

        private MonoStateGroup Group(params MonoStateBase[] elements)
        {
            // Reuses the host's group if one was already added, so every call works on a single
            // MonoStateGroup component.
            var group = _host.GetComponent<MonoStateGroup>() ?? _host.AddComponent<MonoStateGroup>();
            Set(typeof(MonoStateGroup), group, "elements", elements);
            return group;
        }

        /// <summary>
        /// Throws a NullReferenceException if the field is not declared on exactly this type,
        /// because GetField then returns null.
        /// </summary>
        private static void Set(System.Type type, object owner, string field, object value) =>
            type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(owner, value);

        [Fact]
        public void ANearlySquareScreenGetsItsStateOnTheChildrenThatHoldIt()
        {
            var tallOnly = Element(("9:19", true));
            // Target starts inactive so that it ends active only if the 4:5 state was really
            // applied.
            var layout = Element(("9:19", false), ("4:5", true));
            layout.Target.SetActive(false);
            Set(typeof(MonoResolutionController), _host.AddComponent<MonoResolutionController>(), "group", Group(tallOnly, layout));
            // 1080 by 1280 gives a width of about 0.84 per unit of height: nearer 4:5 (0.8) than
            // 9:19 (about 0.47).
            Screen.SetResolution(1080, 1280, false);
            try
            {
                _host.SetActive(true);
            }
            finally
            {
                // Restores the landscape resolution even if activation throws, so later tests do
                // not start with this screen size.
                Screen.SetResolution(1920, 1080, false);
            }

            Assert.True(layout.Target.activeSelf);
            Assert.True(tallOnly.Target.activeSelf);
        }

        [Fact]
        public void AGroupsIndexIsClampedToEachChildsStates()
        {
            var three = Element(("a", false), ("b", false), ("c", true));
            var two = Element(("a", false), ("b", true));
            var group = Group(three, two);

            // Index 2 is past the last state of the two-state element, and the assertions show it
            // clamps to that element's index 1 (active), while the three-state element takes its
            // own index 2.
            group.ApplyStateToTarget(2);
            Assert.True(three.Target.activeSelf);
            Assert.True(two.Target.activeSelf);

            two.Target.SetActive(false);
            // With the two-state target off, taking index 2 writes the inactive value into that
            // element's last state, index 1 after clamping, so applying 1 below turns the target
            // off.
            group.TakeTargetToState(2);
            two.Target.SetActive(true);
            two.ApplyStateToTarget(1);
            Assert.False(two.Target.activeSelf);
        }

        [Fact]
        public void AnAddedStateStartsAsACopyOfTheLastOne()
        {
            var element = _host.AddComponent<MonoStateBehaviour>();
            var target = new GameObject("target").AddComponent<Camera>();
            element.Target = target;
            var on = new MonoStateBehaviourInfo { Name = "on" };
            // Captures the camera's current enabled flag (true) into the only state.
            on.Take(target);
            Set(typeof(MonoStateElement<Behaviour, MonoStateBehaviourInfo>), element, "states", new[] { on });

            // The copy is made from the last state, "on", so it also holds enabled true, and
            // applying it re-enables the camera disabled just below.
            element.AddState("copy");
            target.enabled = false;
            element.ApplyStateToTarget("copy");

            Assert.True(target.enabled);
        }
    }
}
