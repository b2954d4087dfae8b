/*
 * Holds the data for one 2D animation: its time range, looping flag, a list of sprites with
 * optional separate alpha textures, animation nodes and particle nodes, and a properties
 * dictionary. The runtime cache turns the sprite list into flat parallel arrays of texture
 * instance ids, pixel sizes, UV bounds and packing offsets. Each getter reads one image's slice of
 * those arrays by image index. InitCache has to run before any getter, because every array starts
 * out null. ClearCache drops the arrays so that the next InitCache rebuilds them from the current
 * Images list.
 */
namespace UnityCommon.Anim2D
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    [AdvancedInspector.AdvancedInspector(false, true)]
    public class AnimData2D : ScriptableObject
    {
        /// <summary>
        /// CacheData is a struct held in a field, so InitCache and ClearCache, which call through
        /// this.cache, change the stored arrays in place. Calling them on a copy in a local
        /// variable would leave this field untouched.
        /// </summary>
        [NonSerialized]
        public CacheData cache;
        /// <summary>
        /// AnimRenderer2D.CurrentTime clamps playback time to StartTime..EndTime, reading them
        /// through the controller's AnimData.
        /// </summary>
        public float StartTime;
        public float EndTime;

        [AdvancedInspector.Inspect]
        public bool Looping;

        [AdvancedInspector.Inspect]
        public List<SpriteWithAlpha> Images = new List<SpriteWithAlpha>();

        [AdvancedInspector.Inspect]
        public AnimData2DNode[] Nodes;
        public AnimData2DNode[] ParticleNodes;
        public Vector2 size = new Vector2(250f, 250f);

        [AdvancedInspector.Inspect, SerializeField]
        public AnimPropertiesDictionary Properties = new AnimPropertiesDictionary();

        /// <summary>
        /// Only arrays that are still null get built, so calling this again after editing Images
        /// changes nothing until ClearCache has run.
        /// </summary>
        public void InitCache()
        {
            this.cache.Init(this.Images);
        }

        /// <summary>
        /// After this, every getter below fails with a null reference until InitCache runs again.
        /// </summary>
        public void ClearCache()
        {
            this.cache.Clear();
        }

        /// <summary>
        /// Returns the instance id of the main texture, or of Texture2D.whiteTexture when the entry
        /// or its texture is missing.
        /// </summary>
        public int GetImageID(int imageindex)
        {
            return this.cache.ImageIDs[imageindex, 0];
        }

        /// <summary>
        /// Returns the alpha texture's instance id, or the white texture's id when there is no
        /// alpha texture or no main texture.
        /// </summary>
        public int GetImageAlphaID(int imageindex)
        {
            return this.cache.ImageIDs[imageindex, 1];
        }

        /// <summary>
        /// Sizes are stored in pairs, so image 3 reads ImageSizes[6] for width and ImageSizes[7]
        /// for height.
        /// </summary>
        public void GetImageSize(int imageindex, out float w, out float h)
        {
            w = this.cache.ImageSizes[imageindex * 2];
            h = this.cache.ImageSizes[(imageindex * 2) + 1];
        }

        /// <summary>
        /// Storage order is U1, U2, V1, V2 with a stride of 4, which differs from the order of the
        /// out parameters. Each value is assigned by its own offset, so the outputs stay correct.
        /// </summary>
        public void GetImageUV(int imageindex, out float u1, out float v1, out float u2, out float v2)
        {
            u1 = this.cache.ImageUVs[imageindex * 4];
            u2 = this.cache.ImageUVs[(imageindex * 4) + 1];
            v1 = this.cache.ImageUVs[(imageindex * 4) + 2];
            v2 = this.cache.ImageUVs[(imageindex * 4) + 3];
        }

        /// <summary>
        /// Reads the X/Y pair that Init computed, either the packing correction or the pivot,
        /// depending on whether the sprite is packed.
        /// </summary>
        public void GetImagePackOffset(int imageindex, out float packing_ofsx, out float packing_ofsy)
        {
            packing_ofsx = this.cache.ImagePackOffset[imageindex * 2];
            packing_ofsy = this.cache.ImagePackOffset[(imageindex * 2) + 1];
        }

        /// <summary>
        /// Pairs a Sprite with an optional alpha texture; most properties pass straight through to
        /// the sprite.
        /// </summary>
        [Serializable]
        public class SpriteWithAlpha
        {
            public Sprite sprite;
            public Texture2D alpha;

            public string name
            {
                get
                {
                    return this.sprite.name;
                }
            }

            public bool packed
            {
                get
                {
                    return this.sprite.packed;
                }
            }

            public Texture2D texture
            {
                get
                {
                    // Yields null when no sprite is assigned, which is how Init decides that an
                    // entry is missing.
                    return (this.sprite != null) ? this.sprite.texture : null;
                }
            }

            public Texture2D Alpha
            {
                get
                {
                    // Gated on sprite, not alpha: with no sprite this is null even if an alpha
                    // texture is assigned.
                    return (this.sprite != null) ? this.alpha : null;
                }
            }

            public Rect textureRect
            {
                get
                {
                    return this.sprite.textureRect;
                }
            }

            public Rect rect
            {
                get
                {
                    return this.sprite.rect;
                }
            }

            public Vector2 textureRectOffset
            {
                get
                {
                    return this.sprite.textureRectOffset;
                }
            }

            public Vector2 pivot
            {
                get
                {
                    return this.sprite.pivot;
                }
            }

            public static implicit operator Sprite(SpriteWithAlpha swa)
            {
                return swa.sprite;
            }
        }

        /// <summary>
        /// Flat per-image arrays indexed as image * stride + offset, using the constants below for
        /// each array's stride and field offsets.
        /// </summary>
        public struct CacheData
        {
            [NonSerialized]
            public Texture[,] ImagesTexture;
            [NonSerialized]
            public int[,] ImageIDs;
            [NonSerialized]
            public float[] ImageSizes;
            public const int ImageSize_ofs_Count = 2;
            public const int ImageSize_ofs_W = 0;
            public const int ImageSize_ofs_H = 1;
            [NonSerialized]
            public float[] ImageUVs;
            public const int ImageUV_ofs_Count = 4;
            public const int ImageUV_ofs_U1 = 0;
            public const int ImageUV_ofs_U2 = 1;
            public const int ImageUV_ofs_V1 = 2;
            public const int ImageUV_ofs_V2 = 3;
            [NonSerialized]
            public float[] ImagePackOffset;
            public const int ImagePackOffset_ofs_Count = 2;
            public const int ImagePackOffset_ofs_X = 0;
            public const int ImagePackOffset_ofs_Y = 1;
            public void Clear()
            {
                this.ImagesTexture = null;
                this.ImageIDs = null;
                this.ImageSizes = null;
                this.ImageUVs = null;
                this.ImagePackOffset = null;
            }

            public void Init(List<AnimData2D.SpriteWithAlpha> Images)
            {
                // forceRebuild is false here, so each of the five arrays is built only when it is
                // null.
                bool forceRebuild = false;
                if (forceRebuild || this.ImageIDs == null)
                {
                    // Column 0 holds the main texture's id and column 1 holds the alpha texture's
                    // id.
                    this.ImageIDs = new int[Images.Count, 2];
                    for (int i = 0; i < Images.Count; i++)
                    {
                        if ((Images[i] != null) && (Images[i].texture != null))
                        {
                            // The alpha texture's bias is set only inside this branch, that is,
                            // only when the main texture's bias was not already -0.5.
                            if (Images[i].texture.mipMapBias != -0.5f)
                            {
                                Images[i].texture.mipMapBias = -0.5f;
                                if (Images[i].Alpha != null)
                                {
                                    Images[i].Alpha.mipMapBias = -0.5f;
                                }
                            }
                            // An entry that has a texture but no alpha texture gets the white
                            // texture's id for its alpha.
                            this.ImageIDs[i, 0] = Images[i].texture.GetInstanceID();
                            this.ImageIDs[i, 1] = (Images[i].alpha != null) ? Images[i].alpha.GetInstanceID() : Texture2D.whiteTexture.GetInstanceID();
                        }
                        else
                        {
                            // A null entry, or one without a texture, uses the white texture for
                            // both slots.
                            this.ImageIDs[i, 0] = Texture2D.whiteTexture.GetInstanceID();
                            this.ImageIDs[i, 1] = Texture2D.whiteTexture.GetInstanceID();
                        }
                    }
                }
                if (forceRebuild || (this.ImageSizes == null))
                {
                    this.ImageSizes = new float[Images.Count * 2];
                    for (int j = 0; j < Images.Count; j++)
                    {
                        if ((Images[j] != null) && (Images[j].texture != null))
                        {
                            this.ImageSizes[j * 2] = Images[j].textureRect.width;
                            this.ImageSizes[(j * 2) + 1] = Images[j].textureRect.height;
                        }
                        else
                        {
                            // Missing entries fall back to a 32 by 32 size.
                            this.ImageSizes[j * 2] = 32f;
                            this.ImageSizes[(j * 2) + 1] = 32f;
                        }
                    }
                }
                if (forceRebuild || (this.ImageUVs == null))
                {
                    this.ImageUVs = new float[Images.Count * 4];
                    for (int k = 0; k < Images.Count; k++)
                    {
                        if ((Images[k] != null) && (Images[k].texture != null))
                        {
                            // Pixel bounds are scaled by texelSize (1 / texture size). For
                            // example, xMin 64 and xMax 128 on a 256-wide texture give u1 0.25 and
                            // u2 0.5. Missing entries keep UVs of 0.
                            this.ImageUVs[k * 4] = Images[k].textureRect.xMin * Images[k].texture.texelSize.x;
                            this.ImageUVs[(k * 4) + 1] = Images[k].textureRect.xMax * Images[k].texture.texelSize.x;
                            this.ImageUVs[(k * 4) + 2] = Images[k].textureRect.yMin * Images[k].texture.texelSize.y;
                            this.ImageUVs[(k * 4) + 3] = Images[k].textureRect.yMax * Images[k].texture.texelSize.y;
                        }
                    }
                }
                if (forceRebuild || (this.ImagePackOffset == null))
                {
                    this.ImagePackOffset = new float[2 * Images.Count];
                    for (int m = 0; m < Images.Count; m++)
                    {
                        if ((Images[m] != null) && (Images[m].texture != null))
                        {
                            // Packed example: rect.width 100, textureRect.width 80 and
                            // textureRectOffset.x 4 give (100 - 80) * 0.5 - 4 = 6.
                            if (Images[m].packed)
                            {
                                this.ImagePackOffset[m * 2] = ((Images[m].rect.width - Images[m].textureRect.width) * 0.5f) - Images[m].textureRectOffset.x;
                                this.ImagePackOffset[(m * 2) + 1] = ((Images[m].rect.height - Images[m].textureRect.height) * 0.5f) - Images[m].textureRectOffset.y;
                            }
                            else
                            {
                                // Unpacked sprites store the pivot, with Y negated.
                                this.ImagePackOffset[m * 2] = Images[m].pivot.x;
                                this.ImagePackOffset[(m * 2) + 1] = -Images[m].pivot.y;
                            }
                        }
                    }
                }
                if (forceRebuild || (this.ImagesTexture == null))
                {
                    // Column 0 holds the main texture and column 1 holds the alpha field as
                    // assigned. Missing entries get the white texture in both slots.
                    this.ImagesTexture = new Texture[Images.Count, 2];
                    for (int n = 0; n < Images.Count; n++)
                    {
                        if ((Images[n] != null) && (Images[n].texture != null))
                        {
                            this.ImagesTexture[n, 0] = Images[n].texture;
                            this.ImagesTexture[n, 1] = Images[n].alpha;
                        }
                        else
                        {
                            this.ImagesTexture[n, 0] = Texture2D.whiteTexture;
                            this.ImagesTexture[n, 1] = Texture2D.whiteTexture;
                        }
                    }
                }
            }
        }
    }
}
