/*
 * Tests that AnimRenderer2D plays AnimData2D data built in memory: the renderer is attached to a
 * GameObject, then engine frames are advanced. The first test checks the current time, node
 * positions, the mesh, the materials and looping. The second checks that setting a tint keeps a
 * controller that was passed in. The "Engine" collection makes xUnit run these tests one after
 * another with the other engine tests, never in parallel.
 */
using System;
using UnityCommon.Anim2D;
using UnityEngine;
using Xunit;

namespace UnityCommonTests
{
    [Collection("Engine")]
    public class AnimRenderer2DTests
    {
        /// <summary>
        /// Reads timeXY as triples of time, x and y, one key frame per triple. For example (0, 0,
        /// 0, 1, 50, 100) gives key frames at time 0 with (0, 0) and at time 1 with (50, 100).
        /// Integer division drops any trailing values that don't make a full triple.
        /// </summary>
        private static AnimData2DNode Node(string name, AnimData2DNode.Type type, params float[] timeXY)
        {
            AnimData2DNode node = new AnimData2DNode { Name = name, NodeType = type, ImageIndexLocal2Global = new[] { 0 } };
            node.KeyFrames = new AnimData2DNode.KeyFrame[timeXY.Length / 3];
            for (int i = 0; i < node.KeyFrames.Length; i++)
            {
                node.KeyFrames[i] = new AnimData2DNode.KeyFrame { Time = timeXY[i * 3] };
                // Copies the defaults first, so a key frame differs from them only in its first
                // two values, the position.
                Array.Copy(AnimData2DNode.DefaultValues, node.KeyFrames[i].Values, AnimData2DNode.ValueCount);
                node.KeyFrames[i].Values[0] = timeXY[i * 3 + 1];
                node.KeyFrames[i].Values[1] = timeXY[i * 3 + 2];
            }
            return node;
        }

        [Fact]
        public void PlaysKeyframesIntoNodesAndMeshAndLoops()
        {
            AnimData2D data = ScriptableObject.CreateInstance<AnimData2D>();
            data.EndTime = 1f;
            data.Looping = true;
            Texture2D texture = new Texture2D(64, 32);
            data.Images.Add(new AnimData2D.SpriteWithAlpha { sprite = Sprite.Create(texture, new Rect(0, 0, 64, 32), new Vector2(0.5f, 0.5f)), alpha = new Texture2D(64, 32) });
            data.Nodes = new[] { Node("body", AnimData2DNode.Type.Sprite, 0f, 0f, 0f, 1f, 50f, 100f), Node("controlpoint_top", AnimData2DNode.Type.ControlPoint, 0f, 100f, 200f) };
            data.ParticleNodes = new AnimData2DNode[0];
            GameObject go = new GameObject("anim");
            AnimRenderer2D renderer = go.AddComponent<AnimRenderer2D>();

            renderer.SetAnimData(data);
            // Half a second of frames with EndTime 1, so CurrentTime should read 0.5.
            Engine.RunFrames(Engine.FramesPerSecond / 2);

            AnimController2D controller = renderer.AnimController;
            Assert.Equal(0.5f, renderer.CurrentTime, 3);
            // The control point holds (100, 200) at every time, which comes out as (2, 4), the
            // same fifty units per world unit as the body below.
            Assert.Equal(new Vector3(2f, 4f, 0f), renderer.GetNodeLocalPosition(controller.FindNodeIDByName("controlpoint_top"), 0f));
            Assert.Equal(-1, controller.FindNodeIDByName("missing"));
            // Half way, the body is at (25, 50) animation units: half a world unit across, one up.
            Assert.Equal(new Vector3(0.5f, 1f, 0f), controller.GetNodePosition(0));
            // The single sprite node gives four vertices.
            Assert.Equal(4, controller.Mesh.vertices.Length);
            Assert.Single(go.GetComponent<MeshRenderer>().sharedMaterials);

            // One more second brings the time to 1.5, which wraps to 0.5 because Looping is set,
            // and the animation doesn't report done.
            Engine.RunFrames(Engine.FramesPerSecond);
            Assert.Equal(0.5f, renderer.CurrentTime, 3);
            Assert.False(controller.IsAnimationDone);
            UnityEngine.Object.DestroyImmediate(go);
        }

        [Fact]
        public void ATintKeepsTheControllerThatWasGiven()
        {
            AnimData2D data = ScriptableObject.CreateInstance<AnimData2D>();
            data.EndTime = 1f;
            data.Nodes = new[] { Node("controlpoint_top", AnimData2DNode.Type.ControlPoint, 0f, 100f, 200f) };
            data.ParticleNodes = new AnimData2DNode[0];
            AnimController2D controller = AnimController2D.Create();
            controller.Init(data);
            GameObject go = new GameObject("anim");
            AnimRenderer2D renderer = go.AddComponent<AnimRenderer2D>();
            renderer.SetAnimData(data, AnimRenderer2D.DEFAULT_START_TIME, controller);

            renderer.TintColor = Color.red;

            Assert.Same(controller, renderer.AnimController);
            UnityEngine.Object.DestroyImmediate(go);
        }
    }
}
