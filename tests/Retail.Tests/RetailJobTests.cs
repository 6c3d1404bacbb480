/*
 * Builds scenes from parts, customizable objects, UI groups, view state handlers and a display
 * activator, then drives them with Player clicks and frame steps. The tests check several jobs:
 * colour presets paint per-renderer materials, configuration ids apply and raise change events,
 * and a cycler wraps and stops when hidden. Environment buttons swap scenes, menus, outlines and
 * binding, and part buttons refill a colour tray. View buttons place the camera and set states,
 * and a display activator waits its frames. Each test sets fields through Add and Set before
 * activating its root.
 */
using System.Collections.Generic;
using System.Linq;
using MireVio;
using MireVio.Demos.TechRetailInStore;
using MireVio.Demos.TechRetailInStore.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Target = MireVio.Demos.TechRetailInStore.ColorPresetCustomizablePart.RuntimeTargetMaterial;

namespace Retail.Tests
{
    /// <summary>The jobs of MireVio.Demos.TechRetailInStore (colours, configurations, cycler, environments, customisation UI, views, displays) as a scene joins its components.</summary>
    public class RetailJobTests : Scene
    {
        private static readonly Color Red = new Color(1, 0, 0), Blue = new Color(0, 0, 1);

        /// <summary>
        /// Adds a ColorPresetCustomizablePart on a new child object named name, with the given
        /// presets. Targets are left for callers to set, and QRCodeTests reuses this helper.
        /// </summary>
        internal static ColorPresetCustomizablePart Part(GameObject parent, string name, params Color[] colors) =>
            Add<ColorPresetCustomizablePart>(Go(name, parent), "presetColors", colors);

        [Fact]
        public void ColourPartPaintsItsTargetsOwnMaterialsAndSkipsABadSlot()
        {
            var root = Go("Watch");
            var shared = new Material { name = "Metal" };
            var body = Add<MeshRenderer>(Go("Body", root));
            // The body has a plain material in slot 0 and the shared "Metal" in slot 1. The strap
            // uses the same shared material in slot 0.
            body.sharedMaterials = new[] { new Material(), shared };
            var strap = Add<MeshRenderer>(Go("Strap", root));
            strap.sharedMaterials = new[] { shared };
            var part = Part(root, "Colour", Color.white, Red);
            // Three targets: body slot 1, strap slot 3, which the strap's single material doesn't
            // have, and strap slot 0.
            Set(part, "targets", new[]
            {
                new Target { renderer = body, materialIndex = 1 },
                new Target { renderer = strap, materialIndex = 3 },
                new Target { renderer = strap, materialIndex = 0 }
            });
            root.SetActive(true);

            // Applying option 1 must skip slot 3 without failing and paint Red on both renderers'
            // own materials. The shared asset and body slot 0 stay white.
            part.ApplyOption(1);

            Assert.Equal(1, part.SelectedOption);
            Assert.Equal(Red, Mat(body, 1).color);
            Assert.Equal(Red, Mat(strap, 0).color);
            Assert.Equal(Color.white, Mat(body, 0).color);
            Assert.Equal(Color.white, shared.color);
        }

        [Fact]
        public void ActiveConfigurationAppliesIdsAndReportsChanges()
        {
            var root = Go("Watch");
            // A has three presets and B and C two each, so there are 3 × 2 × 2 = 12 combinations,
            // checked below.
            var parts = new[] { Part(root, "A", Color.white, Red, Blue), Part(root, "B", Color.white, Red), Part(root, "C", Color.white, Red) };
            // B starts on option 1, so the starting id reads "0-1-0".
            Set(parts[1], "defaultOption", 1);
            var watch = Add<CustomizableGameObject>(root, "parts", parts.Cast<CustomizablePart>().ToArray());
            var seen = new List<string>();
            watch.onActiveConfigurationChanged += id => seen.Add(id.StringValue);
            root.SetActive(true);
            Assert.Equal("0-1-0", watch.ActiveConfiguration.StringValue);

            // Setting "2-0-1" applies options 2, 0 and 1. Changing B then gives "2-1-1", so
            // exactly two change events are expected.
            watch.ActiveConfiguration = ConfigurationId.Parse("2-0-1");
            parts[1].ApplyOption(1);

            Assert.Equal(new[] { 2, 1, 1 }, parts.Select(p => p.SelectedOption));
            Assert.Equal(new[] { "2-0-1", "2-1-1" }, seen);
            // Pairs each yielded id with the active configuration read during enumeration. The
            // check holds only if every id is applied before it is yielded.
            var applied = watch.ApplyAllCombinations().Select(id => (id, watch.ActiveConfiguration)).ToList();
            Assert.Equal(12, applied.Count);
            Assert.All(applied, a => Assert.Equal(a.Item1, a.Item2));
        }

        [Fact]
        public void CyclerStepsEachIntervalWrapsAndStopsWhenHidden()
        {
            var root = Go("Watch");
            var part = Part(root, "Colour", Color.white, Red, Blue);
            Add<AutomaticCustomizablePartCycler>(root, "part", part, "delayInterval", 0.5f);
            root.SetActive(true);
            var options = new List<int> { part.SelectedOption };
            // Three half-second intervals step the options 0, 1, 2, then wrap back to 0.
            for (int i = 0; i < 3; i++)
            {
                Player.RunSeconds(0.5f);
                options.Add(part.SelectedOption);
            }
            // After hiding, two seconds cover four intervals, yet the option must stay 0, showing
            // the cycler stops while inactive.
            root.SetActive(false);
            Player.RunSeconds(2);

            Assert.Equal(new[] { 0, 1, 2, 0 }, options);
            Assert.Equal(0, part.SelectedOption);
        }

        /// <summary>
        /// Names each environment after its scene object, which is also the key the sidebar menus
        /// use.
        /// </summary>
        private static EnvironmentSwitcher.Environment Env(GameObject scene) => new EnvironmentSwitcher.Environment { name = scene.name, sceneObject = scene };

        [Fact]
        public void EnvironmentButtonShowsItsEnvironmentOutlineAndMenuAndRebinds()
        {
            var root = Go("Scene");
            var studio = Go("Studio", root);
            Add<ExaminableGameObject>(Go("Watch", studio));
            var street = Go("Street", root);
            var phone = Go("Phone", street);
            Add<ExaminableGameObject>(phone);
            // Street starts hidden, so Studio is the initial environment and its watch the initial
            // target.
            street.SetActive(false);
            var switcher = Add<EnvironmentSwitcher>(Go("Switcher", root), "environments", new List<EnvironmentSwitcher.Environment> { Env(studio), Env(street) });
            var canvas = Go("Canvas", root);
            var binder = Add<UIBinder>(canvas, "environments", switcher);
            // After a switch, the binder's target is expected to become the examinable in the
            // newly shown environment, here the phone.
            Add<RebindOnEnvironmentSwitch>(canvas);
            var bar = Go("Bar", canvas);
            var outlines = Add<SelectionOutlineGroup>(bar);
            var sample = Button(bar, "Sample");
            var sampleButton = Add<EnvironmentSwitcherButton>(sample.gameObject, "button", sample);
            Outline(sample);
            // The group clones the sample button once per environment, and the outline group marks
            // the selected one.
            var group = Add<EnvironmentSwitcherButtonGroup>(bar, "sampleButton", sampleButton, "selectionGroup", outlines);
            var menus = new Dictionary<string, GameObject> { ["Studio"] = Go("Studio Menu", canvas), ["Street"] = Go("Street Menu", canvas) };
            var animator = Add<Animator>(canvas);
            var sidebar = Add<Sidebar>(canvas, "animator", animator, "buttonGroup", group, "menus", (SerializableDictionary<string, GameObject>)menus);
            var open = Button(canvas, "Open");
            open.onClick.AddListener(() => sidebar.InspectorSetVisible(true));
            root.SetActive(true);
            Player.RunFrames(1);
            // At start only the Studio button is outlined.
            Assert.True(Outlined(group.GetButton(0)) && !Outlined(group.GetButton(1)));

            // Clicking the Street button must hide Studio, show Street, move the outline, swap the
            // menus and rebind to the phone.
            Assert.True(Player.Click(group.GetButton(1).GetComponent<Button>()));
            Player.RunFrames(1);

            Assert.False(studio.activeSelf);
            Assert.True(street.activeSelf);
            Assert.Equal(new[] { false, true }, bar.GetComponentsInChildren<EnvironmentSwitcherButton>().Select(Outlined));
            Assert.False(menus["Studio"].activeSelf);
            Assert.True(menus["Street"].activeSelf);
            Assert.Same(phone, binder.Target);
            Assert.True(Player.Click(open));
            // Opening the sidebar is checked through the animator's "Is Visible" bool.
            Assert.True(animator.GetBool(Animator.StringToHash("Is Visible")));
        }

        [Fact]
        public void PartButtonsFillTheTrayAndASwatchAppliesAndOutlinesItsColour()
        {
            var root = Go("Scene");
            var watch = Go("Watch", root);
            // The body part has no render targets and is labelled by its displayName. The strap
            // has no examinable, so its label comes from its object name "Strap".
            var body = Part(watch, "Body", Color.white, Red, Blue);
            Add<ExaminableGameObject>(body.gameObject, "displayName", "Watch Body");
            var strapRenderer = Add<MeshRenderer>(Go("Strap", watch));
            strapRenderer.sharedMaterials = new[] { new Material() };
            var strap = Add<ColorPresetCustomizablePart>(strapRenderer.gameObject, "presetColors", new[] { Color.white, Blue },
                "targets", new[] { new Target { renderer = strapRenderer } });
            Add<CustomizableGameObject>(watch, "parts", new CustomizablePart[] { body, strap });
            var canvas = Go("Canvas", root);
            Add<UIBinder>(canvas, "target", watch);
            var trayObject = Go("Tray", canvas);
            Add<SelectionOutlineGroup>(trayObject);
            var swatch = Button(trayObject, "Swatch");
            Outline(swatch);
            var tray = Add<ColorPresetTray>(trayObject, "sampleColorButton",
                Add<ColorPresetButton>(swatch.gameObject, "image", swatch.image, "button", swatch));
            var partGroup = Go("Parts", canvas);
            var sample = Button(partGroup, "Part");
            var text = Add<TextMeshProUGUI>(Go("Label", sample.gameObject));
            Add<CustomizableGameObjectButtonGroup>(partGroup, "samplePartButton", Add<CustomizablePartButton>(sample.gameObject,
                "button", sample, "text", text, "previewImage", sample.image, "tray", tray));
            root.SetActive(true);
            Player.RunFrames(1);
            var partButtons = partGroup.GetComponentsInChildren<CustomizablePartButton>();
            Assert.Equal(new[] { "Watch Body", "Strap" }, partButtons.Select(b => b.GetComponentInChildren<TextMeshProUGUI>().text));
            // The tray starts with one swatch per preset of the first part, which is three for the
            // body.
            Assert.Equal(3, trayObject.GetComponentsInChildren<ColorPresetButton>().Length);

            // Clicking the strap's button refills the tray with the strap's two presets.
            Player.Click(partButtons[1].GetComponent<Button>());
            Player.RunFrames(1);
            var swatches = trayObject.GetComponentsInChildren<ColorPresetButton>();
            // The second swatch must apply Blue to the strap, paint its material and take the
            // outline.
            Player.Click(swatches[1].GetComponent<Button>());

            Assert.Equal(new[] { Color.white, Blue }, swatches.Select(s => s.GetComponent<Image>().color));
            Assert.Equal(1, strap.SelectedOption);
            Assert.Equal(Blue, Mat(strapRenderer, 0).color);
            Assert.Equal(new[] { false, true }, swatches.Select(Outlined));
        }

        private class StateHandler : ViewStateHandler
        {
            /// <summary>
            /// Records the last state name it was given. states serves as both the supported states
            /// and the count.
            /// </summary>
            public string state;
            public string[] states = { };
            public override IEnumerable<string> SupportedStates => states;
            public override int StateCount => states.Length;
            public override void OnSetState(string name) => state = name;
        }

        [Fact]
        public void ViewButtonsMoveTheCameraSetStatesAndOutlineTheView()
        {
            var root = Go("Scene");
            var camera = Add<HologramCamera>(Go("Camera", root)).transform;
            var watch = Go("Watch", root);
            watch.transform.localPosition = new Vector3(0, 1, 0);
            var front = Go("Front Pose", watch).transform;
            front.localPosition = new Vector3(0, 0, -2);
            var side = Go("Side Pose", watch).transform;
            side.localPosition = new Vector3(2, 0, 0);
            side.localRotation = Quaternion.Euler(0, -90, 0);
            // The band has priority 1 and states Closed and Open. The lid has priority 5 and the
            // single state Shut.
            var band = Add<StateHandler>(Go("Band", watch), "priority", 1, "states", new[] { "Closed", "Open" });
            var lid = Add<StateHandler>(Go("Lid", watch), "priority", 5, "states", new[] { "Shut" });
            var sideSprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
            var previews = ScriptableObject.CreateInstance<ViewPreviewSpriteCollection>();
            // Only the Side view has a preview sprite.
            Set(previews, "previewSprites", (SerializableDictionary<string, Sprite>)new Dictionary<string, Sprite> { ["Side"] = sideSprite });
            var viewable = Add<ViewableGameObject>(watch, "previewSprites", previews, "views", new[]
            {
                new ViewableGameObject.ViewData { name = "Front", objectPosition = front, stateName = "Closed" },
                new ViewableGameObject.ViewData { name = "Side", objectPosition = side, stateName = "Open" }
            });
            var canvas = Go("Canvas", root);
            Add<UIBinder>(canvas, "target", watch);
            var bar = Go("Views", canvas);
            var outlines = Add<SelectionOutlineGroup>(bar);
            var sample = Button(bar, "View");
            sample.image.color = Blue;
            Outline(sample);
            Add<TextMeshProUGUI>(Go("Label", sample.gameObject));
            var group = Add<ViewableGameObjectButtonGroup>(bar, "selectionGroup", outlines, "sampleButton", Add<SetViewableViewButton>(sample.gameObject));
            root.SetActive(true);
            Player.RunFrames(1);
            var buttons = bar.GetComponentsInChildren<SetViewableViewButton>();
            // AllStates lists the higher-priority lid's state before the band's.
            Assert.Equal(new[] { "Shut", "Closed", "Open" }, viewable.AllStates);
            // The view without a preview keeps the sample's Blue, while the one with a sprite
            // turns white to show it.
            Assert.Equal(new[] { Blue, Color.white }, buttons.Select(b => b.GetComponent<Image>().color));
            Assert.Same(sideSprite, buttons[1].GetComponent<Image>().sprite);

            // Clicking Side puts the camera at the watch position (0,1,0) plus the pose offset
            // (2,0,0), giving (2,1,0). The -90° yaw reads back as 270.
            Player.Click(buttons[1].GetComponent<Button>());

            Assert.Equal(new Vector3(2, 1, 0), camera.position);
            // Uses == because Unity's Vector3 operator compares within a small tolerance, while
            // Assert.Equal would need exact floats.
            Assert.True(new Vector3(0, 270, 0) == camera.eulerAngles);
            // Both handlers receive "Open", including the lid, whose states don't contain it.
            Assert.Equal(("Open", "Open", "Side"), (band.state, lid.state, viewable.CurrentViewName));
            Assert.Equal(new[] { false, true }, buttons.Select(Outlined));
            // Disabling and re-enabling the group must keep the outline on Side.
            group.enabled = false;
            group.enabled = true;
            Assert.Equal(new[] { false, true }, buttons.Select(Outlined));
            // Rebinding rebuilds the buttons, and after a frame the outline must again mark the
            // current view.
            group.Bind(viewable);
            Player.RunFrames(1);
            Assert.Equal(new[] { false, true }, bar.GetComponentsInChildren<SetViewableViewButton>().Select(Outlined));
            // Resetting returns to the first view: camera at (0,1,-2) and band state Closed.
            viewable.ResetView();
            Assert.Equal(new Vector3(0, 1, -2), camera.position);
            Assert.Equal("Closed", band.state);
        }

        private class DecliningHandler : StateHandler
        {
            /// <summary>
            /// The custom callback always returns false, declining to place the camera itself.
            /// </summary>
            public override System.Func<Transform, ViewableGameObject.ViewData, bool> CustomSetViewCallback => (camera, view) => false;
        }

        [Fact]
        public void ADeclinedViewCallbackFallsBackToTheDefaultPlacement()
        {
            var watch = Go("Watch");
            var front = Go("Front Pose", watch).transform;
            front.localPosition = new Vector3(0, 0, -2);
            Add<DecliningHandler>(Go("Band", watch), "states", new[] { "Closed" });
            var viewable = Add<ViewableGameObject>(watch, "views", new[] { new ViewableGameObject.ViewData { name = "Front", objectPosition = front, stateName = "Closed" } });
            var camera = Go("Camera").transform;
            watch.SetActive(true);

            // With the callback declined, the camera must still go to the Front pose, at (0,0,-2)
            // because the watch sits at the origin.
            viewable.SetView(camera, "Front");

            Assert.Equal(new Vector3(0, 0, -2), camera.position);
        }

        [Fact]
        public void DisplayActivatorOpensTheSecondDisplayAfterItsFrames()
        {
            var root = Go("Scene");
            Add<DisplayActivator>(root, "delayFrames", 2);
            root.SetActive(true);
            // With delayFrames 2, the second display is still inactive after two frames and
            // becomes active on the third.
            Player.RunFrames(2);
            Assert.False(Display.displays[1].active);
            Player.RunFrames(1);
            Assert.True(Display.displays[1].active);
        }
    }
}
