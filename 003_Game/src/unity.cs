/*
 * Lua module exposing GameObject and Transform to scripts, with no enums, plus a helper that
 * builds a texture from a file's bytes read through UnityCommon.VFS.
 */
using System;
using SharpLua;
using UnityEngine;
using System.IO;

[LuaModuleAttribute]
[LuaFunctionAttribute]
public class unity : sys.script.ISwigModule
{
	public Type[] RegisteredTypes
	{
		get { return new Type[] { typeof(GameObject), typeof(Transform) }; }
	}

	public string[] RegisteredEnumNamespaces
	{
		get { return new string[] {}; }
	}

	public Type[] RegisteredEnums
	{
		get { return new Type[] {}; }
	}

	public bool StrongEnums
	{
		get { return true; }
	}
	
	
	public static Texture2D TextureFromResources(string path) 
	{
		Stream s = UnityCommon.VFS.OpenFile(path, FileMode.Open);
		byte[] texbytes = new byte[s.Length];
		s.Read(texbytes, 0, (int)s.Length);
		
		// The 4x4 size is only initial; LoadImage resizes the texture to the decoded image.
		Texture2D imageTex=new Texture2D(4, 4);
		imageTex.LoadImage(texbytes);
		return imageTex;
	}
}
