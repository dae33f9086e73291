/*
 * Fetches remote text or images into a Pipe object that callers poll, caching files in the
 * temporary cache folder. Download and DownloadAdvert start a coroutine on this component and
 * return the Pipe at once. The coroutine fills outputText, outputTexture and outputSprite, or
 * error, and sets ready last. coDownload reads the cached file when present unless forced,
 * choosing the loader by extension; otherwise it fetches the URL and writes the result to the
 * cache. coDownloadAdvert fetches without caching.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class Downloader : MonoBehaviour {

	public static string Cache_path;
	public static Downloader instance;

	private static Dictionary <string,int> aws;

	void Awake () {
		instance = this;
		Cache_path = Application.temporaryCachePath;
	}

	// ************************************
	// **** 	InBuild class definitions	***
	// ************************************

	public class Pipe {
		public string outputText;
		public bool ready;
		public string error;
		public Sprite outputSprite;
		public Texture2D outputTexture;
	}



	public IEnumerator coDownload(Pipe p, string url, string file_name, bool forceDownload = false) {

		string f_path = Cache_path + "/" + file_name;

		if (!forceDownload && File.Exists(f_path)) {
			FileInfo fi = new FileInfo(f_path);
			// A cached file with any other extension leaves every output empty, yet ready is still
			// set.
			switch (fi.Extension) {
				case ".txt":
					p.outputText = File.ReadAllText(f_path);
					break;
				case ".png" :
					Texture2D pngTex = new Texture2D(1, 1, TextureFormat.ARGB32, false, true);
					pngTex.LoadImage(File.ReadAllBytes (f_path));
					p.outputTexture = pngTex;
					p.outputSprite = Sprite.Create (pngTex, new Rect (0, 0, pngTex.width, pngTex.height), new Vector2(0.5f, 0.5f));
					break;
				case ".jpg" :
					Texture2D jpgTex = new Texture2D(1, 1, TextureFormat.RGB24, false, true);
					jpgTex.LoadImage(File.ReadAllBytes (f_path));
					p.outputTexture = jpgTex;
					p.outputSprite = Sprite.Create (jpgTex, new Rect (0, 0, jpgTex.width, jpgTex.height), new Vector2(0.5f, 0.5f));
					break;
			}
			yield return new WaitForSeconds(0.1f);
		} else {
			WWW www = new WWW(url);
			yield return www;

			if (www.error == null) {
				// Each read of www.texture makes a new texture, so it is read once.
				Texture2D texture = www.texture;
				// A texture 8 pixels wide falls through to the text branch.
				if ((texture != null) && (texture.width != 8)) {
					// The raw response bytes are cached, so a later cached read picks its loader
					// from file_name's extension, not from the data.
					SaveTextureToFile(www.bytes, file_name);
					p.outputSprite = Sprite.Create (texture, new Rect (0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
					p.outputTexture = texture;
				} else if (www.text != null) {
					File.WriteAllText(f_path,www.text);
					p.outputText = www.text;
				}
			} else {
					p.error = www.error;
				}
			www.Dispose();
		}
		// Set last so a caller polling ready sees the outputs already filled.
		p.ready = true;
	}

	public IEnumerator coDownloadAdvert(Pipe p, string url) {
		WWW www = new WWW(url);
		yield return www;
		
		if (www.error == null) {
			Texture2D texture = www.texture;
			if ((texture != null) && (texture.width != 8)) {
				p.outputSprite = Sprite.Create (texture, new Rect (0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
				p.outputTexture = texture;
			} else if (www.text != null) {
				p.outputText = www.text;
			}
		} else {
			p.error = www.error;
		}
		p.ready = true;
		www.Dispose();
	}

	public Pipe DownloadAdvert(string url) {
		Pipe	p = new Pipe();
		StartCoroutine(coDownloadAdvert(p,url));
		return p;
	}


	/// <summary>
	/// The coroutine runs up to its first yield before this returns, so a cached file's outputs may
	/// already be set while ready is still false.
	/// </summary>
	public Pipe Download(string url, string file_name, bool force=false) {
		Pipe	p = new Pipe();
		StartCoroutine(coDownload(p,url,file_name,force));

		return p;
	}



	// ************************************
	// **** 	Texture save and load		***
	// ************************************

	public void SaveTextureToFile(byte[] bytes, string fileName) {
		string path = Cache_path + "/" + fileName;
		File.WriteAllBytes(path, bytes);
	}

	public byte[] LoadTextureFromFile(string fileName) {
		string path = Cache_path + "/" + fileName;
		return File.ReadAllBytes(path);
	}

}
