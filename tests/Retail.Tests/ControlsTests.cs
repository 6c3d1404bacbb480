using System;
using System.Collections.Generic;
using System.Reflection;
using DG.Tweening;
using MireVio;
using MireVio.Demos.TechRetailInStore;
using MireVio.Demos.TechRetailInStore.Controls;
using UnityEngine;
using Xunit;
using Target = MireVio.Demos.TechRetailInStore.ColorPresetCustomizablePart.RuntimeTargetMaterial;

namespace Retail.Tests
{
    /// <summary>The jobs of MireVio.Demos.TechRetailInStore.Controls (hand control, key toggler, transform setter, collider bounds, watch band views, colour fade) as a scene joins its components.</summary>
    public class ControlsTests : Scene
    {
        private Transform target, left, right;
        private HandController hands;

        private static bool Near(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-3f;
        private static bool Near(Quaternion a, Quaternion b) => Quaternion.Angle(a, b) < 0.1f;

        /// <summary>A hand controller over a watch at (0, 0, 1), a hologram camera at (0, 0, -2) and two untracked
        /// palms tagged as their hands, with colliders; hand distance 0.2..0.6 maps to scale 0.5..2. Root inactive.</summary>
        private GameObject HandScene()
        {
            var root = Go("Scene");
            Add<HologramCamera>(Go("Camera", root)).transform.localPosition = new Vector3(0, 0, -2);
            target = Go("Watch", root).transform;
            target.localPosition = new Vector3(0, 0, 1);
            left = Palm(root, "LeftHand", -0.5f);
            right = Palm(root, "RightHand", 0.5f);
            hands = Add<HandController>(Go("Hand Controller", root), "target", target, "palmL", left, "palmR", right,
                "minMaxRangeToMinMaxScale", new Vector4(0.2f, 0.6f, 0.5f, 2));
            return root;
        }

        private static Transform Palm(GameObject root, string hand, float x)
        {
            var palm = Go(hand, root);
            palm.tag = hand;
            palm.transform.localPosition = new Vector3(x, 0, 0);
            Add<BoxCollider>(palm);
            palm.SetActive(false);
            return palm.transform;
        }

        [Fact]
        public void OnlyATouchingHandsMovementTurnsTheTarget()
        {
            HandScene().SetActive(true);
            left.gameObject.SetActive(true);
            Player.RunFrames(2);
            left.localPosition += new Vector3(0.1f, 0, 0);
            Player.RunFrames(30);
            Assert.True(Near(Quaternion.identity, target.rotation));

            Player.TriggerStay(hands.gameObject, left.GetComponent<Collider>());
            left.localPosition += new Vector3(0.1f, 0, 0);
            Player.RunFrames(30);

            // 0.1 to the right: 0.8 degrees per physics step about -y, decaying by 0.8 a step, about 4 in all.
            Assert.InRange(target.eulerAngles.y, 355.5f, 356.5f);
            Assert.True(Near(new Vector3(0, 0, 1), target.position));
        }

        [Fact]
        public void TwoHandsScaleWithinTheRangeAboutTheCameraAndLeavingResetsIt()
        {
            HandScene().SetActive(true);
            left.gameObject.SetActive(true);
            right.gameObject.SetActive(true);
            Player.RunFrames(60);
            Assert.True(Near(new Vector3(2, 2, 2), target.localScale));
            Assert.True(Near(new Vector3(0, 0, 4), target.position));

            left.localPosition = new Vector3(-0.05f, 0, 0);
            right.localPosition = new Vector3(0.05f, 0, 0);
            Player.RunFrames(60);
            Assert.True(Near(new Vector3(0.5f, 0.5f, 0.5f), target.localScale));
            Assert.False(Near(Quaternion.identity, target.rotation));

            left.gameObject.SetActive(false);
            right.gameObject.SetActive(false);
            Player.RunSeconds(0.6f);

            Assert.True(Near(Vector3.one, target.localScale));
            Assert.True(Near(new Vector3(0, 0, 1), target.position));
            Assert.True(Near(Quaternion.identity, target.rotation));
        }

        [Fact]
        public void IdleResetsThenRevolvesAfterFourQuietSecondsAndStopsWhenAHandComes()
        {
            HandScene().SetActive(true);
            target.position = new Vector3(1, 0, 1);
            Player.RunSeconds(3.9f);
            Assert.False(hands.IsIdle);
            Assert.True(Near(new Vector3(1, 0, 1), target.position));

            Player.RunSeconds(0.8f);
            Assert.True(hands.IsIdle);
            Assert.True(Near(new Vector3(0, 0, 1), target.position));
            Player.RunSeconds(1);
            Assert.InRange(Quaternion.Angle(Quaternion.identity, target.rotation), 10, 180);

            right.gameObject.SetActive(true);
            Player.RunFrames(1);
            var stopped = target.rotation;
            Player.RunSeconds(1);

            Assert.False(hands.IsIdle);
            Assert.True(Near(stopped, target.rotation));
        }

        [Fact]
        public void WatchBandTweensTheWatchToTheViewAndSwingsItsParts()
        {
            var root = HandScene();
            var side = Go("Side Pose", root).transform;
            side.localPosition = new Vector3(2, 1, 0);
            side.localRotation = Quaternion.Euler(0, -90, 0);
            side.localScale = new Vector3(1.5f, 1.5f, 1.5f);
            var front = Go("Front Pose", root).transform;
            front.localPosition = new Vector3(0, -1, 0);
            var parts = new[] { Go("Clasp", target.gameObject).transform, Go("Link", target.gameObject).transform };
            parts[0].localRotation = Quaternion.Euler(30, 0, 0);
            parts[1].localRotation = Quaternion.Euler(0, 0, 45);
            var shadow = Go("Shadow", root).transform;
            var open = Go("Open Shadow", root).transform;
            open.localScale = new Vector3(2, 1, 2);
            var closed = Go("Closed Shadow", root).transform;
            closed.localScale = new Vector3(0.5f, 1, 0.5f);
            var display = Go("Display", root);
            var viewable = Add<ViewableGameObject>(display, "views", new[]
            {
                new ViewableGameObject.ViewData { name = "Front", objectPosition = front, stateName = "Closed" },
                new ViewableGameObject.ViewData { name = "Side", objectPosition = side, stateName = "Open" }
            });
            var band = Add<AnimateWatchBand>(display, "target", target, "parts", parts, "handController", hands,
                "shadowObj", shadow, "shadowOpen", open, "shadowClosed", closed);
            root.SetActive(true);
            var camera = HologramCamera.Instance.transform;

            viewable.SetView(camera, "Side");
            Player.RunSeconds(1);
            Assert.True(Near(side.position, target.position) && Near(side.rotation, target.rotation) && Near(side.localScale, target.localScale));
            Assert.True(Near(Quaternion.Euler(0, -90, 180), parts[0].localRotation) && Near(Quaternion.identity, parts[1].localRotation));
            Assert.True(Near(open.localScale, shadow.localScale));
            Assert.True(Near(new Vector3(0, 0, -2), camera.position));

            viewable.SetView(camera, "Front");
            Player.RunSeconds(1);
            Assert.True(Near(front.position, target.position) && Near(Quaternion.identity, target.rotation) && Near(Vector3.one, target.localScale));
            Assert.True(Near(Quaternion.Euler(30, 0, 0), parts[0].localRotation) && Near(Quaternion.Euler(0, 0, 45), parts[1].localRotation));
            Assert.True(Near(closed.localScale, shadow.localScale));
            Assert.Throws<NotSupportedException>(() => band.OnSetState("Ajar"));
        }

        [Fact]
        public void KeyTogglerSetsItsObjectsAtStartAndFlipsThemOnItsKeyOnly()
        {
            var root = Go("Scene");
            var lamp = Go("Lamp", root);
            var dark = Go("Dark", root);
            Add<KeyToggler>(Go("Toggler", root), "key", KeyCode.L, "objects", new List<GameObject> { lamp },
                "oppositeObjects", new List<GameObject> { null, dark });
            root.SetActive(true);
            Assert.True(lamp.activeSelf && !dark.activeSelf);

            Player.PressKey(KeyCode.L);
            Player.RunFrames(1);
            Assert.True(!lamp.activeSelf && dark.activeSelf);
            Player.PressKey(KeyCode.Alpha1);
            Player.RunFrames(1);
            Assert.True(!lamp.activeSelf && dark.activeSelf);
        }

        [Fact]
        public void TransformSetterSnapsItsTargetsBackOnEachEnable()
        {
            var root = Go("Scene");
            var lid = Go("Lid", root).transform;
            var type = typeof(TransformSetter).GetNestedType("LocalTransformValue", BindingFlags.NonPublic);
            var value = Activator.CreateInstance(type);
            Set(value, "target", lid);
            Set(value, "localPosition", new Vector3(0, 1, 0));
            Set(value, "localEulerAngles", new Vector3(0, 90, 0));
            Set(value, "localScale", new Vector3(2, 2, 2));
            var values = Array.CreateInstance(type, 2);
            values.SetValue(value, 1);
            var setter = Go("Setter", root);
            Add<TransformSetter>(setter, "localValues", values);
            root.SetActive(true);
            lid.localPosition = Vector3.zero;
            lid.localRotation = Quaternion.identity;

            setter.SetActive(false);
            setter.SetActive(true);

            Assert.True(Near(new Vector3(0, 1, 0), lid.localPosition) && Near(new Vector3(2, 2, 2), lid.localScale));
            Assert.True(Near(Quaternion.Euler(0, 90, 0), lid.localRotation));
        }

        [Fact]
        public void ColliderBoundsCoverTheActiveChildRenderersShrunkByThePercentage()
        {
            var root = Go("Watch");
            var box = Add<BoxCollider>(root);
            var model = Go("Model", root);
            foreach (var (name, at) in new[] { ("Face", new Vector3(1, 0, 0)), ("Strap", new Vector3(-2, 1, 0)), ("Spare", new Vector3(10, 0, 0)) })
            {
                var r = Add<MeshRenderer>(Go(name, model));
                r.transform.localPosition = at;
                r.localBounds = new Bounds(Vector3.zero, new Vector3(2, 2, 2));
            }
            model.transform.GetChild(2).gameObject.SetActive(false);
            Add<AutomaticBoxColliderBounds>(root, "boxCollider", box, "source", model);
            root.SetActive(true);
            Player.RunFrames(1);

            // Renderers span x -3..2, y -1..2, z -1..1; the size is 80% of that.
            Assert.True(Near(new Vector3(4, 2.4f, 1.6f), box.size));
            Assert.True(Near(new Vector3(-0.5f, 0.5f, 0), box.center));
        }

        [Fact]
        public void ColliderWithNoSourceCoversItsOwnObjectInItsOwnSpace()
        {
            var root = Go("Watch");
            root.transform.localPosition = new Vector3(0, 1, 0);
            root.transform.localRotation = Quaternion.Euler(0, 90, 0);
            root.transform.localScale = new Vector3(2, 2, 2);
            var box = Add<BoxCollider>(root);
            var face = Add<MeshRenderer>(Go("Face", root));
            face.transform.localPosition = new Vector3(1, 0, 0);
            foreach (var r in new[] { Add<MeshRenderer>(root), face }) r.localBounds = new Bounds(Vector3.zero, new Vector3(2, 1, 4));
            Add<AutomaticBoxColliderBounds>(root, "boxCollider", box);
            root.SetActive(true);
            Player.RunFrames(1);

            // In the watch's own space the renderers span x -1..2, y -0.5..0.5, z -2..2; the size is 80% of that.
            Assert.True(Near(new Vector3(2.4f, 0.8f, 3.2f), box.size));
            Assert.True(Near(new Vector3(0.5f, 0, 0), box.center));
        }

        [Fact]
        public void DoTweenEnablerFadesAPartsColourToThePreset()
        {
            var root = Go("Watch");
            var strap = Add<MeshRenderer>(Go("Strap", root));
            strap.sharedMaterials = new[] { new Material() };
            var red = new Color(1, 0, 0);
            var part = Add<ColorPresetCustomizablePart>(strap.gameObject, "presetColors", new[] { Color.white, red },
                "targets", new[] { new Target { renderer = strap } });
            var watch = Add<CustomizableGameObject>(root, "parts", new CustomizablePart[] { part });
            Add<CustomizableObjectDoTweenEnabler>(root, "target", watch);
            root.SetActive(true);

            part.ApplyOption(1);
            Player.RunFrames(6);
            // In-out quad over 0.5 s: a fifth of the time gives 8% of the change.
            Assert.InRange(Mat(strap, 0).color.g, 0.91f, 0.93f);
            Player.RunFrames(25);
            Assert.True(red == Mat(strap, 0).color);
        }

        [Fact]
        public void DORevolveTurnsAboutThePivotKeepingTheRadius()
        {
            var root = Go("Scene");
            var pivot = Go("Pivot", root).transform;
            pivot.localPosition = new Vector3(0, 0, 1);
            var watch = Go("Watch", root).transform;
            watch.localPosition = new Vector3(1, 0, 1);
            watch.localRotation = Quaternion.Euler(0, 90, 0);
            root.SetActive(true);

            var tween = CustomDOTweenExtensions.DORevolve(watch, pivot, new Vector3(0, 360, 0), 2, RotateMode.WorldAxisAdd).SetEase(Ease.Linear);
            Player.RunSeconds(1);
            Assert.True(Near(new Vector3(-1, 0, 1), watch.position));
            Assert.InRange(Quaternion.Angle(Quaternion.Euler(0, 90, 0), watch.rotation), 179.9f, 180);
            Player.RunSeconds(1.05f);

            Assert.False(tween.IsActive());
            Assert.True(Near(new Vector3(1, 0, 1), watch.position));
        }
    }
}
