// The host's part of the game: builds in code the objects a scene would hold, runs frames through
// the engine stand-in's loop, sends what a player or the device would, and prints what the
// components produced.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
	private class VisibilityListener : MonoBehaviour
	{
		private void OnChildBecameVisible(Component _child)
		{
			Console.WriteLine("  {0} heard that {1} became visible", name, _child.name);
		}
	}

	public static void Main()
	{
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "racer-example");

		Console.WriteLine("== Camera and shaders");
		GameObject cameraObject = new GameObject("Main Camera");
		cameraObject.tag = "MainCamera";
		cameraObject.AddComponent<MainCamera>();
		cameraObject.AddComponent<ShaderWarmer>();
		Host.Frame();
		Console.WriteLine("  MainCamera.Get is {0}", MainCamera.Get.name);

		Console.WriteLine("== Atlas and products");
		SimpleAtlas atlas = ScriptableObject.CreateInstance<SimpleAtlas>();
		atlas.m_atlasResolution = 256;
		atlas.m_tileWidth = 64;
		atlas.m_tileHeight = 64;
		atlas.m_tilesX = 4;
		atlas.m_tilesY = 4;
		atlas.m_flipY = true;
		Console.WriteLine("  frame 6: {0}, uv {1}", atlas.GetFrameRect(6), atlas.GetFrameUVRect(6));
		ProductInfo product = ScriptableObject.CreateInstance<ProductInfo>();
		product.m_storeKitID = "Com.Racer.UnlockAllTracks";
		Console.WriteLine("  product id: {0}", product.ID);

		Console.WriteLine("== Visibility");
		GameObject car = new GameObject("Car");
		car.AddComponent<VisibilityListener>();
		GameObject body = new GameObject("Body");
		body.transform.parent = car.transform;
		body.AddComponent<SendVisibilityUpwards>();
		body.SendMessage("OnBecameVisible");

		GraphicsScene.Run();
		TrackScene.Run();
		PurchasesScene.Run();
		CloudScene.Run();
		SocialScene.Run();
		MatchesScene.Run();
	}
}
