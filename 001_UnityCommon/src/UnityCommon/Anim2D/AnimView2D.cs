/*
 * Builds and updates one dynamic Unity mesh that draws every sprite node of a 2D animation as a
 * quad of four vertices. Create takes an instance from a static pool. Init copies the animation's
 * image cache, makes one sprite per Sprite node sorted by depth and builds the mesh with one
 * submesh per run of equal material properties. Each frame PrepareForRender writes the
 * controller's keyframe values into the vertex, color and UV arrays and sets dirty flags, and
 * UpdateMesh uploads only the flagged arrays. Destroy frees the sprites and mesh and returns the
 * instance to the pool.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using AdvancedInspector;
using UnityCommon.Diff2D;
using UnityCommon.PolyManager2D;
using UnityEngine;


namespace UnityCommon.Anim2D
{
	public class AnimView2D
	{
		/// <summary>
		/// Four entries per sprite in NodeSprites order, so sprite i owns indices i*4 to i*4+3;
		/// sized in SetupMesh and written by PrepareForRender.
		/// </summary>
		public Vector3[] verts;
		public Color32[] colors;
		public Vector2[] uvs;
		public UnityEngine.Mesh mesh;

		[DllImport("native")]
		static extern void ProcessAnimVerts(ref float verts, ref float nodeparams);

		/// <summary>
		/// Reused transform for every sprite. Init starts it as identity and only its 2D rotation,
		/// scale and translation entries are overwritten, so the z of each raw vertex passes
		/// through unchanged.
		/// </summary>
		private Matrix4x4 mCBA;

        /// <summary>
        /// Set by PrepareForRender and updateSpriteColors, cleared by UpdateMesh once the matching
        /// array is uploaded.
        /// </summary>
        public bool dirtyVerts, dirtyColors, dirtyUVs;

        [Inspect]
        private Anim2DSprite[] NodeSprites;

        private AnimData2D.CacheData remap;

        private MaterialProperties[] _materialProperties;
        /// <summary>
        /// One entry per submesh of the mesh, in submesh order, filled by SetupMesh.
        /// </summary>
        public MaterialProperties[] MaterialProperties
        {
            get
            {
                return _materialProperties;
            }
        }

		private AnimView2D()
		{
					
		}

        /// <summary>
        /// Shared by all instances. Destroy pushes onto it and Create pops the most recently pushed
        /// instance, which keeps its old arrays until Init replaces them.
        /// </summary>
        static List<AnimView2D> pool = new List<AnimView2D>();
        public static AnimView2D Create()
        {
            AnimView2D returnValue;

            if (pool.Count > 0)
            {
                returnValue = pool[pool.Count - 1];
                pool.RemoveAt(pool.Count - 1);
            }
            else
            {
                returnValue = new AnimView2D();
            }

            return returnValue;
        }

        public void Destroy()
        {
            Kill();
            pool.Add(this);
        }

        /// <summary>
        /// Clears the cache, then takes the texture table, image IDs, sizes, UVs and pack offsets
        /// from the animation data's cache; sprite image indices index into these.
        /// </summary>
        public void ApplyRemap(AnimData2D animData)
        {
            remap.Clear();

            remap.ImagesTexture = animData.cache.ImagesTexture;
            remap.ImageIDs = animData.cache.ImageIDs;
            remap.ImageSizes = animData.cache.ImageSizes;
            remap.ImageUVs = animData.cache.ImageUVs;
            remap.ImagePackOffset = animData.cache.ImagePackOffset;
        }

    	/// <summary>
    	/// Must follow Create and come before PrepareForRender or UpdateMesh, since it sets
    	/// NodeSprites and, through SetupMesh, the mesh and its arrays.
    	/// </summary>
    	public void Init(AnimController2D controller)
    	{
            mCBA = Matrix4x4.identity;
            var animData = controller.AnimData;

            ApplyRemap(animData);
            var livingNodes = new List<Anim2DSprite>();

            for (int i = 0; i < animData.Nodes.Length; i++)
            {
                if (animData.Nodes[i].NodeType == AnimData2DNode.Type.Sprite)
                {
                    var imageIndex = controller.getSpriteForNode(i); //looks up for local to global image index. I.e. "boy.theme(image1.png)" -> "render.atlas"

                    var sprite = Anim2DSprite.Create();
                    var nodestate = controller.nodeStates[i];
                    var node = animData.Nodes[i];

                    // Depth is the node's current z keyframe minus its offset z, times 1000 and
                    // truncated; z 0.5 with offset 0.2 gives 300.
                    sprite.depth = (int) (1000* (nodestate.currentKeyFrameValue[2] - node.OffsetPos.z));

                    // Column 0 of the texture table fills texture and column 1 fills alpha; the
                    // color starts white.
                    var materialProperties = new MaterialProperties
                    {
                        shader = animData.Nodes[i].RenderTypeShader, 
                        texture = remap.ImagesTexture[imageIndex, 0],
                        alpha = remap.ImagesTexture[imageIndex, 1],
                        color = Color.white,
                        renderQueue = 0
                    };

                    sprite.materialProperties = materialProperties;
                    sprite.nodeIdx = i;

                    livingNodes.Add(sprite);
                }
            }

            // Ascending depth puts lower values first in NodeSprites, which fixes their vertex
            // indices and how they group into submeshes.
            livingNodes.Sort((x,y) => x.depth.CompareTo(y.depth));
            NodeSprites = new Anim2DSprite[livingNodes.Count];
            livingNodes.CopyTo(NodeSprites);

            SetupMesh(animData.name);
    	}

        /// <summary>
        /// Destroys every sprite and the mesh at once; NodeSprites must already have been set by
        /// Init.
        /// </summary>
        private void Kill()
        {
            for (int i = 0; i < NodeSprites.Length; ++i)
            {
                NodeSprites[i].Destroy();
            }

            UnityEngine.Object.DestroyImmediate(mesh);
        }
        /// <summary>
        /// Channels 6 to 8 map 1 to 255; channel 9 is also divided by 100, so 100 gives 255 and 50
        /// gives 127 after truncation. The same color goes to all four vertices of the quad.
        /// </summary>
        private void updateSpriteColors(Anim2DSprite sprite, AnimController2D.Node controllernode, int voffset)
        {
            var cur = controllernode.currentKeyFrameValue;
            Color32 compcolor = new Color32();
            compcolor.r = (byte) (cur[6]*255);
            compcolor.g = (byte) (cur[7]*255);
            compcolor.b = (byte)(cur[8] * 255);
            compcolor.a = (byte)(cur[9] * 255*0.01f);

            for (int i = 0; i < 4; i++)
            {
                colors[voffset + i] = compcolor;
            }

            dirtyColors = true;
        }

      	/// <summary>
      	/// Walks NodeSprites in mesh order, so sprite i writes vertices i*4 to i*4+3. Colors and
      	/// vertex positions are rebuilt on every call, while size, packing offset and UVs are
      	/// recomputed only when the chosen image changes. dirtyUVs is not reset between sprites, so
      	/// once it is set every later sprite in the pass rewrites its UVs.
      	/// </summary>
      	public void PrepareForRender(AnimController2D controller)
       	{
            var animData = controller.AnimData;
            for (int i = 0; i < NodeSprites.Length; ++i)
            {
                var voffset = i*4;

            	var sprite = NodeSprites[i];
	            
            	var nodeState = controller.nodeStates[sprite.nodeIdx];
	            var node = animData.Nodes[sprite.nodeIdx];

                updateSpriteColors(sprite, nodeState, voffset);
	           

	            var counter = nodeState.currentKeyFrameValue[0x0a]; //"local" image index. i.e. "render/boy.theme(image1.png)"
                // Adding 0.5 before the cast rounds non-negative values to the nearest integer, so
                // 2.6 gives 3, and the clamp keeps the index inside the table.
                var imgidx = node.ImageIndexLocal2Global[Mathf.Clamp((int)(counter+0.5f), 0, node.ImageIndexLocal2Global.Length - 1)]; //global image index. I.e. image index to atlas index.

                if (sprite.imageIndex != imgidx)
                {
                    // ImageScale cancels out: w and h end up a quarter of the stored image size
                    // and the packing offsets half the stored offset, so an image 64 wide gives w
                    // = 16.
                    var rescale = 0.5f / node.ImageScale;
                    var w = remap.ImageSizes[imgidx * 2] * node.ImageScale * 0.5f * rescale;
                    var h = remap.ImageSizes[imgidx * 2 + 1] * node.ImageScale * 0.5f * rescale;

                    sprite.packingOffsetX = remap.ImagePackOffset[imgidx * 2] * node.ImageScale * rescale;
                    sprite.packingOffsetY = remap.ImagePackOffset[imgidx * 2 + 1] * node.ImageScale * rescale;

                    var uvIndex = imgidx * 4;
                    sprite.u1 = remap.ImageUVs[uvIndex + 0];
                    sprite.u2 = remap.ImageUVs[uvIndex + 1];
                    sprite.v1 = remap.ImageUVs[uvIndex + 2];
                    sprite.v2 = remap.ImageUVs[uvIndex + 3];

                    sprite.imageIndex = imgidx;

                    sprite.setVertexData(w, h);
                    dirtyUVs = true;
                }


                float u1 = sprite.u1;
                float v1 = sprite.v1;
                float u2 = sprite.u2;
                float v2 = sprite.v2;
                float pox = sprite.packingOffsetX;
                float poy = sprite.packingOffsetY;

                int prx, pry;

                {
                    // Channel 11, rounded; any nonzero value mirrors the quad horizontally by
                    // swapping u1 and u2 and negating the x packing offset.
                    prx = (int) (nodeState.currentKeyFrameValue[0x0b] + 0.5f);
                    if (prx != 0)
                    {
                        float t;
                        t = u1; u1 = u2; u2 = t;
                        pox = -pox;

                        dirtyUVs = true;
                    }
                }

                {
                    // Channel 12, rounded; any nonzero value mirrors the quad vertically by
                    // swapping v1 and v2 and negating the y packing offset.
                    pry = (int)(nodeState.currentKeyFrameValue[0x0c] + 0.5f);
                    if (pry != 0)
                    {
                        float t;
                        t = v1; v1 = v2; v2 = t;
                        poy = -poy;

                        dirtyUVs = true;
                    }
                }

                // Catches UV changes that the flips did not flag, such as a flip being turned off,
                // by comparing with the corner values already stored.
                if (uvs[voffset + 0].x != u1 || uvs[voffset + 0].y != v1 || uvs[voffset + 3].x != u2 || uvs[voffset + 3].y != v2)
                {
                    dirtyUVs = true;
                }

                if (dirtyUVs)
                {
                    // Corner layout: vertex 0 is (u1,v1), 1 is (u2,v1), 2 is (u1,v2) and 3 is
                    // (u2,v2), matching the two triangles built in SetupMesh.
                    uvs[voffset + 0].x = u1;
                    uvs[voffset + 0].y = v1;
                    uvs[voffset + 1].x = u2;
                    uvs[voffset + 1].y = v1;
                    uvs[voffset + 2].x = u1;
                    uvs[voffset + 2].y = v2;
                    uvs[voffset + 3].x = u2;
                    uvs[voffset + 3].y = v2;
                }


                var posX = nodeState.currentKeyFrameValue[0];
                var posY = nodeState.currentKeyFrameValue[1];
                var rot = nodeState.currentKeyFrameValue[5];
                var scaleX = nodeState.currentKeyFrameValue[3];
                var scaleY = nodeState.currentKeyFrameValue[4];
                var px = -node.OffsetPos.x;
                var py = -node.OffsetPos.y;


                //this sucks mightily, has to be the slowest part of the anim pipeline.
                //the spritesheets *really* should work with the animation export to avoid this...
                //...since the explicit goal here is to render one mesh with many textures


                int j = (int)(rot*325.949309692f) & 2047;
                // The & 2047 mask keeps the lookup index in 0 to 2047 even for negative rotations,
                // so cos and sin come straight from the tables.
                var c = (float) MathHelper.cos_table[j];
                var s = (float)MathHelper.sin_table[j];

                float baseX = 0, baseY = 0;
                // The baseline is subtracted after the 0.02 scaling, so it is taken in output
                // units rather than keyframe units.
                if (controller.bakedBaseline)
                {
                    baseX = controller.Baseline.x;
                    baseY = controller.Baseline.y;
                }

                // The upper-left 2x2 holds rotation times per-axis scale. The translation rotates
                // the pivot offset plus packing offset, adds the keyframe position, multiplies by
                // 0.02 and then subtracts the baseline.
                mCBA.m00 = 0.02f * c * scaleX;
                mCBA.m01 = 0.02f * -s * scaleY;
                mCBA.m03 = 0.02f * (c * (-px - pox) - s * (-py - poy) + posX) - baseX;

                mCBA.m10 = 0.02f * s * scaleX;
                mCBA.m11 = 0.02f * c * scaleY;
                mCBA.m13 = 0.02f * (s * (-px - pox) + c * (-py - poy) + posY) - baseY;


                // dirtyVerts is set on every pass, so with at least one sprite UpdateMesh
                // re-uploads the vertices each frame.
                for (int j2 = 0; j2 < 4; ++j2)
                {
                    verts[voffset + j2] = mCBA.MultiplyPoint3x4(sprite.RawVertices[j2]);
                }

                dirtyVerts = true;
            }
		}

       	/// <summary>
       	/// Allocates four vertices per sprite and groups consecutive sprites with equal material
       	/// properties into one submesh. Equal properties separated by a different one start a new
       	/// group, so materials A, A, B, A give three submeshes and three MaterialProperties
       	/// entries.
       	/// </summary>
       	private void SetupMesh(string meshname)
       	{
           	mesh = new UnityEngine.Mesh();
            mesh.name = meshname;
            // Marks the mesh for frequent updates because UpdateMesh rewrites its arrays.
            mesh.MarkDynamic();

            var count = NodeSprites.Length;
            verts = new Vector3[count * 4];
            colors = new Color32[count * 4];
            uvs = new Vector2[count * 4];

            mesh.vertices = verts;
            mesh.colors32 = colors;
            mesh.uv = uvs;


            MaterialProperties prevMaterialProperties = new MaterialProperties();
            var shadertextures = new List<MaterialProperties>();
            List<int> trianglesCum = null;
            List<int[]> trianglesSplit = new List<int[]>();

            for (int i = 0; i < count; ++i)
            {
                var sprite = NodeSprites[i];

                if (!sprite.materialProperties.Equals(prevMaterialProperties))
                {
                    prevMaterialProperties = sprite.materialProperties;
                    shadertextures.Add(prevMaterialProperties);

                    // On a material change the finished group is stored and a new one begins; the
                    // last group is stored only after the loop.
                    if (trianglesCum != null)
                    {
                        var arr = new int[trianglesCum.Count];
                        trianglesCum.CopyTo(arr);
                        trianglesSplit.Add(arr);
                    }

                    trianglesCum = new List<int>();
                }
               
                var idx = i*4;

                // Two triangles per quad, 0-2-1 and 1-2-3, sharing the diagonal between vertices 1
                // and 2.
                trianglesCum.Add(idx+0);
                trianglesCum.Add(idx+2);
                trianglesCum.Add(idx+1);
                trianglesCum.Add(idx+1);
                trianglesCum.Add(idx+2);
                trianglesCum.Add(idx+3);
            }

            // With a single material group, the mesh keeps one submesh. With zero sprites,
            // trianglesCum stays null and the mesh gets no triangles.
            if (trianglesCum == null)
            {
                mesh.triangles = new int[0];
            }
            else if (trianglesSplit.Count == 0)
            {
                var arr = new int[trianglesCum.Count];
                trianglesCum.CopyTo(arr);
                mesh.triangles = arr;
            }
            else
            {
                var arr = new int[trianglesCum.Count];
                trianglesCum.CopyTo(arr);
                trianglesSplit.Add(arr);

                mesh.subMeshCount = trianglesSplit.Count;
                for (int i = 0; i < trianglesSplit.Count; ++i)
                {
                    mesh.SetTriangles(trianglesSplit[i], i);
                }
            }

            // One entry per group, in the same order as the submeshes.
            _materialProperties = new MaterialProperties[shadertextures.Count];
            shadertextures.CopyTo(_materialProperties);

            mesh.Optimize();
        }

        /// <summary>
        /// Call after PrepareForRender. It uploads only the arrays marked dirty, recalculates
        /// bounds only when the vertices change and clears each flag after its upload.
        /// </summary>
        public void UpdateMesh()
        {
            if (dirtyVerts)
            {
                mesh.vertices = verts;
                mesh.RecalculateBounds();

                dirtyVerts = false;
            }

            if (dirtyColors)
            {
                mesh.colors32 = colors;

                dirtyColors = false;
            }

            if (dirtyUVs)
            {
	            mesh.uv = uvs;
	            
                dirtyUVs = false;
            }
        }

        public Mesh Mesh
        {
            get
            {
                return mesh;
            }
        }
    }
}
