/*
 * Composes a rider's and a horse's look at runtime. It recolors and patterns regions of per-item
 * atlas textures, instantiates model copies under skeleton bones, shows or hides scene parts, and
 * sets the dirt overlay and stable position from the dresses equipped in GameInterface. Start
 * builds its tables in a required order: decoded sources and working textures, then the per-item
 * coordinate maps, then reference pixel blocks cut using those maps, then bone bind poses, then
 * templates whose local matrices need those poses. InitializePlayer then walks the dresses and
 * calls SetAsset, PlaceAsset, ShowAsset and HideAssetGroup, while ResetPlayer tears placed copies
 * down and defers the rebuild to LateUpdate.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using DALTETEC.Math;
using DALTETEC.Core;

public class AssetComponent : MonoBehaviour
{
	/// <summary>
	/// One recolorable atlas: sourceImageBytes decodes to the reference image that patches are cut
	/// from, mappedTexture seeds the working copy put on body's material, and name prefixes every
	/// reference key of this item.
	/// </summary>
	[System.Serializable]
	public class Item
	{
		public string name;
		public Renderer body;
		public Texture2D mappedTexture;
		public TextAsset sourceImageBytes;
	}

	/// <summary>
	/// A bone that models can be parented to; children of attachableObjects are templates, and the
	/// runtime fields record the skinned mesh that lists the bone, its index there, its bind pose
	/// and each template's matrix relative to it.
	/// </summary>
	[System.Serializable]
	public class Attachable
	{
		public string name;
		public Transform bone;
		public GameObject attachableObjects;

		[System.NonSerialized]
		public SkinnedMeshRenderer skin;
		[System.NonSerialized]
		public int boneIndex;
		[System.NonSerialized]
		public DALTETECMatrix4x4 invPose;
		[System.NonSerialized]
		public Dictionary<string, DALTETECMatrix4x4> locals;
	}

	/// <summary>
	/// A scene part shown by name, or hidden together with every other part sharing its group.
	/// </summary>
	[System.Serializable]
	public class Hidable
	{
		public string name;
		public string group;
		public Transform hidable;
		public bool visible;
	}

	public Item[] listItems;
	public Attachable[] listAttachables;
	public Hidable[] listHidables;
	public Texture[] dirtList;
	public Renderer horseRenderer;

	List<Transform> attachedAssets = new List<Transform>();

	/// <summary>
	/// Parallel to listItems: index i holds the decoded reference image of listItems[i].
	/// </summary>
	Texture2D[] sourceTexture;
	/// <summary>
	/// Working textures that recolored patches are written into; several indexes can point to one
	/// texture when their items share a material.
	/// </summary>
	Texture2D[] applyiedTexture;

	/// <summary>
	/// Per item index, maps a dress id to where its patch lies in the reference image (SourcePos,
	/// SourceDim) and where it goes in the working texture (TargetPos).
	/// </summary>
	Dictionary<string, TextureCoordItem>[] _mappedTextureCoords;
	/// <summary>
	/// Reference pixel blocks keyed as itemName_id, each SourceDim.x by SourceDim.y long.
	/// </summary>
	Dictionary<string, Color[]> _refTextures;
	/// <summary>
	/// Lets items whose renderer gives the same material write into one working texture instead of
	/// each replacing mainTexture.
	/// </summary>
	Dictionary<Material, Texture2D> _appTexturesByMat = new Dictionary<Material, Texture2D>();

	
	/// <summary>
	/// Fifteen 32×32 tiles cut from the first reference image; pattern id n uses tile n-1.
	/// </summary>
	Color[][] _patternTextures;

	/// <summary>
	/// Template transforms keyed as attachableName_childName.
	/// </summary>
	Hashtable _assets;

	bool _isHorseDark = false;
	int _dirtLevel = 0;

	/// <summary>
	/// Original pixels of each template texture, same keys as _assets, used to restore or recolor
	/// placed copies.
	/// </summary>
	Dictionary<string, Color[]> _textureSource;
	/// <summary>
	/// One texture per placed-asset name, reused by every later placement of that name until
	/// ResetPlayer destroys them.
	/// </summary>
	Dictionary<string, Texture2D> _textureDests;

	/// <summary>
	/// Time each care icon was last shown; -1 marks one already hidden so UpdateCare skips it.
	/// </summary>
	Dictionary<string, float> _careTimers;

	bool inInit = false;

	/// <summary>
	/// Set by ResetPlayer so the rebuild runs in the next LateUpdate instead of inside the caller.
	/// </summary>
	protected bool resetPlayer = false;

	// Use this for initialization
	void Awake()
	{
		// Sized from listItems so index i in each array lines up with listItems[i].
		sourceTexture = new Texture2D[listItems.Length];
		applyiedTexture = new Texture2D[listItems.Length];
		_mappedTextureCoords = new Dictionary<string, TextureCoordItem>[listItems.Length];
		_textureSource = new Dictionary<string, Color[]>();
		_textureDests = new Dictionary<string, Texture2D>();
		_assets = new Hashtable ();
		_careTimers = new Dictionary<string, float>();

		_isHorseDark = false;
		_dirtLevel = 0;
	}

	// Use this for initialization
	void Start ()
	{
		// inInit is true only while this setup runs; it is read by the log in ColorAsset.
		inInit = true;
		InitializeAssets();
		InitializeTextureCoords();
		InitializeTextureRefs();
		InitializeListAttachables();
		LoadAttachables();

		InitializePlayer();

		inInit = false;
	}

	void OnDestroy()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
		UpdateCare ();
	}

	void LateUpdate()
	{
		// The rebuild runs once per request, then the flag is cleared.
		if (resetPlayer) {
			InitializePlayer();
			resetPlayer = false;
		}
	}

	/// <summary>
	/// Drops the first underscore-separated part and keeps up to two more: "a_b_c_d" gives "b_c",
	/// "a_b" gives "b"; the name needs at least one underscore.
	/// </summary>
	public static string GetIdFromItemName(string itemName)
	{
		string[] parts = itemName.Split( '_' );
		if ( parts.Length > 2 )
			return parts[ 1 ] + "_" + parts[ 2 ];
		return parts[ 1 ];
	}

	/// <summary>
	/// Removes each listed dress's placed copy whether equipped or not, and destroys the per-name
	/// textures so PlaceAsset creates fresh ones.
	/// </summary>
	public void ResetPlayer()
	{
		foreach (GameInterface.Dresses dress in GameInterface.Instance.dressesList)
		{
			// Remove Asset From mesh
			RemoveAsset(dress.bone, dress.model);
		}

		foreach (Texture2D ut in _textureDests.Values)
			Destroy (ut);
		_textureDests.Clear ();

		resetPlayer = true;
	}



	// INITIAL SETTUP

	void InitializePlayer()
	{
		// Every optional group starts hidden so only parts of equipped dresses end up visible.
		HideAssetGroup("saddle");
		HideAssetGroup("socks");
		HideAssetGroup("add");
		HideAssetGroup("add_pla");

		foreach (GameInterface.Dresses dress in GameInterface.Instance.dressesList)
		{
			// If dress is equipped
			if (dress.equipped)
			{
				// Hair and hats are instantiated on bones; socks and saddles are parts already in
				// the scene that get shown and textured.
				bool isBoneAttached = 
					dress.subType == GameInterface.Dresses.HAIR || 
					dress.subType == GameInterface.Dresses.HATS;

				bool isHidablePart = 
					dress.subType == GameInterface.Dresses.HORSESOCKS || 
					dress.subType == GameInterface.Dresses.HORSESADDLE;

				
				// Check the if a horse object
				if (dress.subType == GameInterface.Dresses.HORSEADDON)
				{
					// A horse add-on with no bone is treated as a scene part; with a bone it is
					// placed like hair.
					if (dress.bone.Equals(string.Empty))
					{
						isBoneAttached = false;
						isHidablePart = true;
					}
					else
					{
						isBoneAttached = true;
						isHidablePart = false;
					}
				}
				
				// Not a hat, positions the part in text or skin
				string character = string.Empty;
				string objName = StableStates.GetIdFromItemName(dress.name);
				
				// Only the rider's and the horse's dresses are placed. Any other type is skipped entirely.
				switch (dress.type)
				{
					case GameInterface.Dresses.GIRL:
						character = "girl";
						break;
					
					case GameInterface.Dresses.HORSE:
						character = "horse";

						if (dress.subType == GameInterface.Dresses.HORSESADDLE)
							character = "saddle";
						else if (dress.subType == GameInterface.Dresses.HORSECRINE)
							character = "horsehair";
						else if (dress.subType == GameInterface.Dresses.HORSESOCKS)
							character = "socks";

						break;
						
					default:
						continue;
				}

				// Attachs assets
				if (isBoneAttached)
				{
					// Girl items skip restoring pixels because ColorAsset right after rewrites the
					// whole texture; an empty model places nothing.
					if (dress.type == GameInterface.Dresses.GIRL)
					{
						if (!dress.model.Equals(string.Empty))
						{
							PlaceAsset (dress.bone, dress.model, false);

							// Add color to asset
							ColorAsset(dress.bone, dress.model, dress.color);
						}
					}
					else
						PlaceAsset (dress.bone, dress.model, true);

				}
				else if (isHidablePart)
				{
					// An id with no underscore names a whole group, which is hidden instead of
					// shown.
					string[] parts = objName.Split( '_' );
					if ( parts.Length > 1 )
					{
						// These three ids share one setup: add_17 or add_01 is shown next to
						// add_02, then ribbon and stripe patches are picked per id; add_17 only
						// sets stripe_02.
						if ( objName.Equals("add_01") || objName.Equals("add_02") || objName.Equals("add_17") )
						{
							if ( objName.Equals("add_17") )
								ShowAsset( "add_17" );
							else ShowAsset( "add_01" );

							ShowAsset( "add_02" );
							if ( objName.Equals("add_01") )
							{
								SetAsset( "ribbon", "ribbon_01", Color.white );
								SetAsset( "stripe", "stripe_01", Color.white );
							}
							else if ( objName.Equals("add_02") )
							{
								SetAsset( "ribbon", "ribbon_02", Color.white );
								SetAsset( "stripe", "stripe_03", Color.white );
							}
							else SetAsset( "stripe", "stripe_02", Color.white );
						}
						else if (character.Equals("saddle"))
						{
							// Both saddle items get the dress's color then its pattern; the
							// pattern pass writes the same region last, so it is what remains
							// unless that dress has no pattern and the call returns early.
							ShowAsset( objName );
							SetAsset( "saddle_01", "saddle_01", dress.color );
							SetAsset( "saddle_01", "saddle_01", dress.pattern );
							SetAsset( "saddle_02", "saddle_02", dress.color );
							SetAsset( "saddle_02", "saddle_02", dress.pattern );
						}
						else
						{
							ShowAsset( objName );							
							SetAsset( character, objName, dress.color );
							SetAsset( character, objName, dress.pattern );
						}
					}
					else HideAssetGroup( objName );
				}
				else
				{
					// Other dresses only change the atlas, with a pattern taking precedence over a
					// color.
					if (dress.hasPattern)
						SetAsset(character, objName, dress.pattern);
					else
						SetAsset(character, objName, dress.color);


					// jeans_03 also shows add_pla_1; any other jeans hides the whole add_pla
					// group.
					string[] parts = objName.Split( '_' );
					if ( parts[0].Equals("jeans") )
					{
						if ( objName.Equals("jeans_03") )
						{
							ShowAsset ("add_pla_1");
						}
						else HideAssetGroup( "add_pla" );
					}
				}

			}	// end if

		}	// end foreach

		// Names bg_0 to bg_5 pick that stable location; any other name falls back to index 0.
		GameInterface.Dresses background = GameInterface.Instance.GetEquippedDressByType(GameInterface.Dresses.BACKGROUND, -1);
		int stationIndex = 0;
		if ( background.name == "bg_0" ) stationIndex = 0;
		else if ( background.name == "bg_1" ) stationIndex = 1;
		else if ( background.name == "bg_2" ) stationIndex = 2;
		else if ( background.name == "bg_3" ) stationIndex = 3;
		else if ( background.name == "bg_4" ) stationIndex = 4;
		else if ( background.name == "bg_5" ) stationIndex = 5;

		// Moves the Player object to the chosen location when it carries a LocationsComponent.
		LocationsComponent locComp = GameObject.Find("Player").GetComponent<LocationsComponent>();
		if ( locComp != null )
		{
			locComp.SetStablePosition( stationIndex );
		}

		// Lower CleanLevel means more dirt; checks run from the strictest threshold and the first
		// that holds wins, so a value below all three gives level 3 and one at or above
		// DirtThreshold gives 0.
		if (GameInterface.Instance.CleanLevel < GameInterface.Instance.VeryVeryDirtThreshold ) {
			SetDirt( 3 );
		} else if (GameInterface.Instance.CleanLevel < GameInterface.Instance.VeryDirtThreshold ) {
			SetDirt( 2 );
		} else if (GameInterface.Instance.CleanLevel < GameInterface.Instance.DirtThreshold ) {
			SetDirt( 1 );
		} else {
			SetDirt( 0 );
		}
	}

	/// <summary>
	/// For each attachable, climbs from its bone toward the root until a subtree holds a
	/// SkinnedMeshRenderer, then finds which renderer lists the bone and keeps that renderer, the
	/// bone's index and its bind pose.
	/// </summary>
	void InitializeListAttachables()
	{
		foreach (Attachable a in listAttachables)
		{
			Transform myNode = a.bone;
			SkinnedMeshRenderer[] renders = myNode.GetComponentsInChildren<SkinnedMeshRenderer>();
			// Stops at the root; with no renderer found the attachable keeps default skin and
			// invPose.
			while (renders.Length == 0 && myNode.parent != null)
			{
				myNode = myNode.parent;
				renders = myNode.GetComponentsInChildren<SkinnedMeshRenderer>();
			}

			if(renders.Length > 0)
			{
				bool found = false;
				foreach(SkinnedMeshRenderer skin in renders)
				{
					Transform[] bones = skin.bones;

					// Reset for each renderer so the index counts bones of the renderer being
					// searched; on a match it is the bone's position in skin.bones, which also
					// indexes bindposes.
					a.boneIndex = 0;
					foreach(Transform node in bones)
					{
						if(node == a.bone)
						{
							found = true;
							break;
						}

						a.boneIndex += 1;
					}

					if(found)
					{
						a.skin = skin;
						a.invPose = skin.sharedMesh.bindposes[a.boneIndex];
						break;
					}
				}
				Asserts.Assert(found);
			}
		}
	}

	void InitializeAssets()
	{
		int index = 0;
		foreach (Item row in listItems)
		{
			// Create texture
			sourceTexture[index] = new Texture2D(1, 1, TextureFormat.RGBA32, false);
			// LoadImage replaces the 1×1 placeholder with the decoded image at its own size.
			sourceTexture[index].LoadImage(row.sourceImageBytes.bytes);

			Texture2D newTexture;
			// Items whose renderer material already has a working texture reuse it rather than
			// creating a second one.
			if (!_appTexturesByMat.TryGetValue(row.body.material, out newTexture))
			{	
				// The working texture starts as an unmipmapped copy of mappedTexture; Apply(false)
				// uploads it without generating mipmaps.
				newTexture = applyiedTexture[index] = new Texture2D(row.mappedTexture.width, row.mappedTexture.height, row.mappedTexture.format, false);
				applyiedTexture[index].SetPixels(row.mappedTexture.GetPixels(0, 0, row.mappedTexture.width, row.mappedTexture.height));
				applyiedTexture[index].Apply(false);
				row.body.material.mainTexture = applyiedTexture[index];
				_appTexturesByMat.Add(row.body.material, newTexture);
			}
			else
			{
				applyiedTexture[index] = newTexture;
			}

			++index;
		}

		// Patterns
		_patternTextures = new Color[ 15 ][];
		// Tile i is the block at x = i*32 on the bottom row, so tile 14 spans x 448 to 479 and the
		// first image must be at least 480 wide.
		for ( int i = 0; i < _patternTextures.Length; ++i )
		{
			_patternTextures[ i ] = sourceTexture[ 0 ].GetPixels( i * 32, 0, 32, 32 );
		}

	}
	
	/// <summary>
	/// Positions here count y from the top of the image; InitializeTextureRefs and SetAsset flip
	/// them for Unity's bottom-based pixel calls.
	/// </summary>
	void InitializeTextureCoords()
	{
		int index = 0;
		foreach (Item row in listItems)
		{
			// Create dictionary
			_mappedTextureCoords[index] = new Dictionary<string, TextureCoordItem>();
			++index;
		}
		
		// Jacket
		_mappedTextureCoords[0].Add("jacket_01", new TextureCoordItem(new IntPair(512, 128), new IntPair(256, 256), new IntPair(0, 0), true));
		_mappedTextureCoords[0].Add("jacket_02", new TextureCoordItem(new IntPair(0, 128), new IntPair(256, 256), new IntPair(0, 0), true));
		_mappedTextureCoords[0].Add("jacket_03", new TextureCoordItem(new IntPair(256, 128), new IntPair(256, 256), new IntPair(0, 0), true));
		_mappedTextureCoords[0].Add("jacket_04", new TextureCoordItem(new IntPair(1920, 128), new IntPair(256, 256), new IntPair(0, 0), true));
		
		// Jeans
		_mappedTextureCoords[0].Add("jeans_00", new TextureCoordItem(new IntPair(1024, 128), new IntPair(128, 256), new IntPair(256, 0), true));
		_mappedTextureCoords[0].Add("jeans_01", new TextureCoordItem(new IntPair(768, 128), new IntPair(128, 256), new IntPair(256, 0), true));
		_mappedTextureCoords[0].Add("jeans_02", new TextureCoordItem(new IntPair(896, 128), new IntPair(128, 256), new IntPair(256, 0), true));
		_mappedTextureCoords[0].Add("jeans_03", new TextureCoordItem(new IntPair(1024, 128), new IntPair(128, 256), new IntPair(256, 0), true));
		
		// Boots
		_mappedTextureCoords[0].Add("boots_00", new TextureCoordItem(new IntPair(1280, 320), new IntPair(128, 64), new IntPair(384, 128), true));
		_mappedTextureCoords[0].Add("boots_01", new TextureCoordItem(new IntPair(1280, 128), new IntPair(128, 64), new IntPair(384, 128), true));
		_mappedTextureCoords[0].Add("boots_02", new TextureCoordItem(new IntPair(1280, 192), new IntPair(128, 64), new IntPair(384, 128), true));
		_mappedTextureCoords[0].Add("boots_03", new TextureCoordItem(new IntPair(1280, 256), new IntPair(128, 64), new IntPair(384, 128), true));
		
		// Head
		_mappedTextureCoords[0].Add("head_00", new TextureCoordItem(new IntPair(1792, 256), new IntPair(128, 128), new IntPair(384, 0), true));
		_mappedTextureCoords[0].Add("head_01", new TextureCoordItem(new IntPair(1536, 128), new IntPair(128, 128), new IntPair(384, 0), true));
		_mappedTextureCoords[0].Add("head_02", new TextureCoordItem(new IntPair(1664, 128), new IntPair(128, 128), new IntPair(384, 0), true));
		_mappedTextureCoords[0].Add("head_05", new TextureCoordItem(new IntPair(1792, 128), new IntPair(128, 128), new IntPair(384, 0), true));
		_mappedTextureCoords[0].Add("head_03", new TextureCoordItem(new IntPair(1536, 256), new IntPair(128, 128), new IntPair(384, 0), true));
		_mappedTextureCoords[0].Add("head_04", new TextureCoordItem(new IntPair(1664, 256), new IntPair(128, 128), new IntPair(384, 0), true));

		// Sixteen hats hat_00 to hat_15 side by side along the top row: hat_03 sits at x 384,
		// hat_15 at x 1920.
		for (int i = 0; i < 16; ++i) {
			string id = string.Empty;
			if (i > 9)
				id += i;
			else
				id += "0" + i;

			int x = i * 128;
			int y = 0;
			_mappedTextureCoords[0].Add("hat_" + id, new TextureCoordItem(new IntPair(x, y), new IntPair(128, 128), new IntPair(0, 0), true));
		}
		
		// Skin
		_mappedTextureCoords[1].Add("skin_00", new TextureCoordItem(new IntPair(1536, 1536), new IntPair(512, 512), new IntPair(0, 0), true));
		// Fifteen skins skin_01 to skin_15 in a four-wide grid of 512 tiles: i = 5 gives skin_06
		// at (512, 512), i = 14 gives skin_15 at (1024, 1536).
		for (int i = 0; i < 15; ++i) {
			string id = (i > 8) ? string.Empty + (i + 1) : "0" + (i + 1);
			
			int x = (i % 4) * 512;
			int y = (i / 4) * 512;
			
			_mappedTextureCoords[1].Add("skin_" + id, new TextureCoordItem(new IntPair(x, y), new IntPair(512, 512), new IntPair(0, 0), true));
		}
		_mappedTextureCoords[1].Add("skin_17", new TextureCoordItem(new IntPair(1024, 2304), new IntPair(512, 512), new IntPair(0, 0), true));
		_mappedTextureCoords[1].Add("skin_16", new TextureCoordItem(new IntPair(1536, 2304), new IntPair(512, 512), new IntPair(0, 0), true));
		
		// Once there are more than two items, indexes up to 7 are written, so listItems must then
		// hold at least eight entries; index 8 needs a ninth.
		if (_mappedTextureCoords.Length > 2)
		{
			// Ribbons
			_mappedTextureCoords[2].Add("ribbon_01", new TextureCoordItem(new IntPair(0, 0), new IntPair(128, 128), new IntPair(0, 0), true));
			_mappedTextureCoords[2].Add("ribbon_02", new TextureCoordItem(new IntPair(128, 0), new IntPair(128, 128), new IntPair(0, 0), true));
			
			// Stripes
			_mappedTextureCoords[3].Add("stripe_01", new TextureCoordItem(new IntPair(0, 2304), new IntPair(128, 16), new IntPair(64, 128), true));
			_mappedTextureCoords[3].Add("stripe_02", new TextureCoordItem(new IntPair(0, 2320), new IntPair(128, 16), new IntPair(64, 128), true));
			_mappedTextureCoords[3].Add("stripe_03", new TextureCoordItem(new IntPair(0, 2336), new IntPair(128, 16), new IntPair(64, 128), true));
			
			// Saddle
			_mappedTextureCoords[4].Add("saddle_01", new TextureCoordItem(new IntPair(0, 0), new IntPair(128, 256), new IntPair(0, 0), true));
			_mappedTextureCoords[5].Add("saddle_02", new TextureCoordItem(new IntPair(128, 0), new IntPair(128, 212), new IntPair(128, 0), true));
			_mappedTextureCoords[6].Add("socks_01", new TextureCoordItem(new IntPair(128, 212), new IntPair(128, 44), new IntPair(128, 212), true));
			
			// Horsehair
			_mappedTextureCoords[7].Add("crine", new TextureCoordItem(new IntPair(0, 0), new IntPair(256, 256), new IntPair(0, 0), true));
	
			if (_mappedTextureCoords.Length > 8)
			{
				// Buckets (food)
				_mappedTextureCoords[8].Add("bucket_apple", new TextureCoordItem(new IntPair(512, 2048), new IntPair(256, 256), new IntPair(0, 0), true));
				_mappedTextureCoords[8].Add("bucket_carrot", new TextureCoordItem(new IntPair(768, 2048), new IntPair(256, 256), new IntPair(0, 0), true));
				_mappedTextureCoords[8].Add("bucket_egg", new TextureCoordItem(new IntPair(1024, 2048), new IntPair(256, 256), new IntPair(0, 0), true));
				_mappedTextureCoords[8].Add("bucket_water", new TextureCoordItem(new IntPair(1280, 2048), new IntPair(256, 256), new IntPair(0, 0), true));
				_mappedTextureCoords[8].Add("bucket_corn", new TextureCoordItem(new IntPair(1536, 2048), new IntPair(256, 256), new IntPair(0, 0), true));
				_mappedTextureCoords[8].Add("bucket_wheat", new TextureCoordItem(new IntPair(1792, 2048), new IntPair(256, 256), new IntPair(0, 0), true));
				_mappedTextureCoords[8].Add("bucket_hay", new TextureCoordItem(new IntPair(512, 2304), new IntPair(256, 256), new IntPair(0, 0), true));
				_mappedTextureCoords[8].Add("bucket_grass", new TextureCoordItem(new IntPair(768, 2304), new IntPair(256, 256), new IntPair(0, 0), true));
			}
		}
	}
	
	/// <summary>
	/// Cuts each mapped patch from its item's reference image; GetPixels counts y from the bottom,
	/// so top-based y becomes height - y - h, e.g. in a 2560-high image stripe_01 at y 2304, height
	/// 16 reads from y 240.
	/// </summary>
	void InitializeTextureRefs()
	{
		// Initialize _refTextures
		_refTextures = new Dictionary<string, Color[]>();
		int count = 0;
		foreach (Item row in listItems)
		{
			foreach (KeyValuePair<string, TextureCoordItem> entry in _mappedTextureCoords[count])
			{
				Color[] hueData = sourceTexture[count].GetPixels(entry.Value.SourcePos.x, sourceTexture[count].height - entry.Value.SourcePos.y - entry.Value.SourceDim.y, entry.Value.SourceDim.x, entry.Value.SourceDim.y);
				// Add throws on a repeated key, so two items with the same name cannot map the
				// same id.
				_refTextures.Add(row.name + "_" + entry.Key, hueData);
			}
			
			++count;
		}
	}

	/// <summary>
	/// Linear search; the first matching name wins and -1 means none.
	/// </summary>
	int GetIndexByName( string name )
	{
		for ( int i = 0; i < listItems.Length; ++i )
		{
			if ( name == listItems[ i ].name ) return i;
		}

		return -1;
	}

	/// <summary>
	/// Records each child of attachableObjects as a template: its local TRS premultiplied by the
	/// bone's bind pose, the transform under attachName_childName, and its texture pixels when the
	/// material holds a Texture2D.
	/// </summary>
	void LoadAttachables()
	{
		foreach(Attachable a in listAttachables)
		{
			int numChildren = a.attachableObjects.transform.GetChildCount();
			a.locals = new Dictionary<string, DALTETECMatrix4x4>();
			for(int i = 0; i < numChildren; i += 1)
			{
				Transform item = a.attachableObjects.transform.GetChild(i);
				a.locals.Add(item.name, a.invPose * DALTETECMatrix4x4.TRS(item.localPosition, item.localRotation, item.localScale));
				// Hashtable.Add throws on a repeated key, so joined attachable and child names
				// must be unique.
				_assets.Add(a.name + "_" + item.name, item);

				Texture2D orig = item.renderer.sharedMaterial.mainTexture as Texture2D;
				if ( orig != null ) _textureSource.Add(a.name + "_" + item.name, orig.GetPixels());
			}
		}
	}
	
	int GetAttachIndexByName( string name )
	{
		for ( int i = 0; i < listAttachables.Length; ++i )
		{
			if ( name == listAttachables[ i ].name ) return i;
		}

		return -1;
	}

	/// <summary>
	/// Looks only at the bone's direct children for the joined name; null when the attachable is
	/// unknown or no copy is placed.
	/// </summary>
	Transform FindPlacedAsset( string attachName, string itemName )
	{
		string name = attachName + "_" + itemName;
		int attachIndex = GetAttachIndexByName(attachName);
		if (attachIndex < 0) return null;

		Attachable a = listAttachables [attachIndex];
		if (a.bone.GetChildCount() > 0) {
			for (int j = 0; j < a.bone.GetChildCount(); ++j) {
				Transform child = a.bone.GetChild(j);
				if (child.name == name) {
					return child;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// The id's second part must parse as an integer; 10 or 12 sets the dark flag and any other
	/// value clears it.
	/// </summary>
	void SetHorseBrightById( string id )
	{
		string[] parts = id.Split( '_' );
		int txtIndex = int.Parse( parts[ 1 ] );
		_isHorseDark = ( txtIndex == 10 || txtIndex == 12 ); 
	}

	public void SetDirt( int level )
	{
		_dirtLevel = level;
		// Level 0 hides the dirt. Dark coats take the last three textures when the list holds six.
		horseRenderer.enabled = level > 0;
		if ( level > 0 )
		{
			// Level is expected in 0 to 3; with six textures a light coat uses index level-1 and a
			// dark coat level+2, so level 2 dark gives index 4.
			horseRenderer.material.mainTexture = dirtList[ ( _isHorseDark && dirtList.Length == 6 ) ? level + 2 : level - 1 ];
		}
	}

	/// <summary>
	/// Shows or hides by moving the named object's world y to 0 or -10, leaving x and z; Find
	/// returns null when no object has that name.
	/// </summary>
	public void SetVisibilityByName( string name, bool flag )
	{
		GameObject ob = GameObject.Find(name);

		if ( flag ){
			Vector3 pos = ob.transform.position;
			pos.y = 0;
			ob.transform.position = pos;
		}
		else
		{
			Vector3 pos = ob.transform.position;
			pos.y = -10;
			ob.transform.position = pos;
		}
	}


	// HIDE ASSETS

	public void HideAssetGroup( string group )
	{
		// Deactivates every part in the group; returns quietly when no list is assigned.
		if ( listHidables == null ) return;
		foreach ( Hidable hid in listHidables ) {
			if ( hid.group.Equals( group ) ) {
				hid.hidable.gameObject.active = false;
			}
		}
	}

	/// <summary>
	/// Activates every part whose name matches exactly; no match changes nothing.
	/// </summary>
	public void ShowAsset( string name )
	{
		foreach ( Hidable hid in listHidables ) {
			if ( hid.name.Equals( name ) ) {
				hid.hidable.gameObject.active = true;
			}
		}
	}


	// SET ASSETS FOR EXTERNAL USAGE

	public void SaveAsset( string name, string id, Color color, int pattern )
	{
		string[] parts = id.Split ('_');

		string key = name + "_" + parts[0] + "_assets";
		PlayerPrefs.SetString( key, id );
		key = name + "_" + parts[0] + "_color";
		PlayerPrefs.SetString( key, GameInterface.Dresses.ComputeColorString( color ) );
		key = name + "_" + parts[0] + "_pattern";
		PlayerPrefs.SetInt( key, pattern );

		GameInterface.Instance.SetLastTimePlayed();
	}

	/// <summary>
	/// Tints a patch by laying each reference pixel over color by its alpha, so alpha 1 keeps the
	/// reference and alpha 0 gives pure color; output alpha is doubled and capped, e.g. 0.3 becomes
	/// 0.6.
	/// </summary>
	public void SetAsset( string name, string id, Color color )
	{
		string checkName = name;
		// Saddle and socks items look up their dress under the horse prefix.
		if (checkName.StartsWith("saddle")) {
			checkName = "horse";
		}
		if (checkName.StartsWith("socks")) {
			checkName = "horse";
		}

		GameInterface.Dresses dress = GameInterface.Instance.GetDressesByName(checkName + "_" + id );
		if ( dress != null ) Debug.Log( "col " + name + "_" + id + " " + dress.hasColor );
		// 1. Check if there is any seted dress!
		if ( dress != null && !dress.hasColor ) return;
		
		// An unknown item name or an id without a reference patch changes nothing and saves
		// nothing.
		int index = GetIndexByName(name);
		if(index >= 0 && _refTextures.ContainsKey(name + "_" + id))
		{
			Color[] hueData = _refTextures[name + "_" + id];
			Color[] assetData = new Color[hueData.Length];
			for(uint i = 0; i < assetData.Length; ++i)
			{
				assetData[ i ] = hueData[ i ] * ( hueData[ i ].a ) + color * ( 1f - hueData[ i ].a );
				assetData[ i ].a = DALTETECMath.Min( 1.0F,  hueData[i].a * 2f );
			}

			TextureCoordItem tci = _mappedTextureCoords[index][id];
			// Writes into the working texture at the patch target with the same y flip; SourceDim
			// sets the size, matching the reference block length.
			applyiedTexture[index].SetPixels(tci.TargetPos.x, applyiedTexture[index].height - tci.TargetPos.y - tci.SourceDim.y, tci.SourceDim.x, tci.SourceDim.y, assetData);
			applyiedTexture[index].Apply( false );

			// Save on the PlayerPrefs
			SaveAsset( name, id, color, -1 );
		
			// Remove the composed color from the Horse colors
			if ( id.StartsWith("skin") )
			{
				// A skin change refreshes the dark flag and reapplies the current dirt level so
				// the overlay matches the coat.
				SetHorseBrightById( id );
				SetDirt( _dirtLevel );
			}
		}
	}

	/// <summary>
	/// Patterns a patch in two passes: the tile is repeated across the patch over white by its
	/// alpha, then the reference pixels are laid over that by their alpha, with alpha forced to 1.
	/// </summary>
	public void SetAsset( string name, string id, int patternId )
	{
		string checkName = name;
		if (checkName.StartsWith("saddle")) {
			checkName = "horse";
		}
		if (checkName.StartsWith("socks")) {
			checkName = "horse";
		}
		
		GameInterface.Dresses dress = GameInterface.Instance.GetDressesByName(checkName + "_" + id );
		if ( dress != null ) Debug.Log( "pat " + name + "_" + id + " " + dress.hasPattern );
		// 1. Check if there is any seted dress!
		if ( dress != null && !dress.hasPattern ) return;

		// patternId counts from 1: values 1 to 15 pick tiles 0 to 14.
		Color[] patternData = _patternTextures[ patternId - 1 ];

		int index = GetIndexByName(name);
		if(index >= 0)
		{
			TextureCoordItem tci = _mappedTextureCoords[index][id];
			
			// Update 1. Add pattern color
			Color[] assetData = new Color[tci.SourceDim.x * tci.SourceDim.y];
			for(int i = 0; i < assetData.Length; ++i)
			{
				int row = i / tci.SourceDim.x;
				// Wraps the 32×32 tile as (row mod 32) * 32 + (i mod 32); every mapped width is a
				// multiple of 32, so i mod 32 is the column mod 32, e.g. width 128, i = 200 is row
				// 1, column 72, p = 32 + 8 = 40.
				int p = ( ( row & 0x1F ) << 5 ) + ( i & 0x1F ); 
				assetData[ i ] = patternData[ p ] * ( patternData[ p ].a ) + Color.white * ( 1f - patternData[ p ].a );
			}
			
			// Update 2. Get color of asset and mix with the pattern
			Color[] hueData = _refTextures[name + "_" + id];
			for(uint i = 0; i < assetData.Length; ++i)
			{
				assetData[ i ] = hueData[ i ] * ( hueData[ i ].a ) + assetData[ i ] * ( 1f - hueData[ i ].a );
				assetData[ i ].a = 1f;
			}
			
			
			// Update 3. Save on the image
			applyiedTexture[index].SetPixels(tci.TargetPos.x, applyiedTexture[index].height - tci.TargetPos.y - tci.SourceDim.y, tci.SourceDim.x, tci.SourceDim.y, assetData);
			applyiedTexture[index].Apply( false );

			// Save on the PlayerPrefs
			SaveAsset( name, id, Color.white, patternId );
		}
	}

	// Ovelays
	public Transform PlaceAsset(string attachName, string itemName, bool setPixels)
	{
		string name = attachName + "_" + itemName;
		int attachIndex = GetAttachIndexByName(attachName);
		// attachName must name an attachable and the joined name a loaded template.
		Attachable attach = listAttachables[attachIndex];
		
		Transform myAsset = (Transform)_assets [name];
		
		DALTETECMatrix4x4 localNode = attach.locals[myAsset.name];
		DALTETECMatrix4x4 globalWorldNode = (DALTETECMatrix4x4)attach.bone.localToWorldMatrix * localNode;
		Transform trans = Instantiate(myAsset, globalWorldNode.position, globalWorldNode.rotation) as Transform;
		trans.name = name;
		trans.parent = attach.bone;
		trans.localScale = localNode.scale;
		attachedAssets.Add(trans);

		// renderer.material gives this copy its own material, so swapping mainTexture leaves the
		// template's shared material untouched.
		Material m = trans.renderer.material;
		Texture2D newTexture = (Texture2D) m.mainTexture;
		Color[] originalTextureData = _textureSource[name];

		Texture2D dupTexture;
		// Copies with the same name share one texture, created with mipmaps on first use, so
		// changing its pixels changes every such copy.
		if (!_textureDests.TryGetValue(name, out dupTexture))
		{	
			dupTexture = new Texture2D(newTexture.width, newTexture.height, newTexture.format, true);
			_textureDests.Add(name, dupTexture);
		}
		m.mainTexture = dupTexture;
		
		// setPixels restores the template's original pixels; without it the texture keeps whatever
		// it held, blank when new.
		if (setPixels)
		{
			dupTexture.SetPixels(originalTextureData);
			dupTexture.Apply(true);
		}
			
		return trans;
	}

	public Transform PlaceAsset(string attachName, string itemName)
	{
		return PlaceAsset(attachName, itemName, true);
	}

	/// <summary>
	/// Destroys the copy's own material with its object; the shared texture stays in _textureDests
	/// for reuse.
	/// </summary>
	public void RemoveAsset (string attachName, string itemName)
	{
		Transform a = FindPlacedAsset( attachName, itemName );
		if ( null != a ) {
			attachedAssets.Remove( a );
			Destroy( a.renderer.material );
			Destroy( a.gameObject );
		}
	}

	/// <summary>
	/// Rebuilds the whole texture from the template's original pixels: opaque pixels keep their
	/// color, transparent ones take the given color, and alpha is forced to 1.
	/// </summary>
	public void ColorAsset( string attachName, string itemName, Color color )
	{
		Transform a = FindPlacedAsset( attachName, itemName );
		if ( null == a ) return;

		Debug.Log("!!!!!!!!!!!!!!!!!!!!!! " + color + " " + itemName + " " + inInit);

		Texture2D newTexture = a.renderer.material.mainTexture as Texture2D;
		Color[] newTextureData = new Color[newTexture.width * newTexture.height];
		Color[] originalTextureData = _textureSource[attachName + "_" + itemName];
		// Lengths match because the per-name texture was created at the template texture's size.
		for(uint i = 0; i < newTextureData.Length; ++i)
		{
			newTextureData[i] = originalTextureData[i] * ( originalTextureData[ i ].a ) + color * ( 1f - originalTextureData[ i ].a );
			newTextureData[ i ].a = 1f;
		}

		newTexture.SetPixels(newTextureData);
		newTexture.Apply(true);
	}
	
	/// <summary>
	/// Copies a reference patch unblended onto a placed copy's texture at the patch target.
	/// </summary>
	public void TexturizeAsset(string attachName, string itemName, string name, string id)
	{
		Transform a = FindPlacedAsset( attachName, itemName );
		if ( null == a ) return;

		int index = GetIndexByName( name );
		if(index >= 0)
		{
			Texture2D newTexture = a.renderer.material.mainTexture as Texture2D;

			TextureCoordItem tci = _mappedTextureCoords[index][id];
			// As in SetAsset, the target y counts from the top, so it is flipped.
			newTexture.SetPixels(tci.TargetPos.x, newTexture.height - tci.TargetPos.y - tci.SourceDim.y, tci.SourceDim.x, tci.SourceDim.y, _refTextures[name + "_" + id]);
			newTexture.Apply(false);
		}
	}

	/// <summary>
	/// Restarts the icon's timer and places it on head_care only when no copy is there yet.
	/// </summary>
	public void ShowCare( string name )
	{
		if (_careTimers.ContainsKey(name)) {
			_careTimers[name] = TimeManager.Instance.MasterSource.TotalTime;
		} else {
			_careTimers.Add(name, TimeManager.Instance.MasterSource.TotalTime);
		}

		if (null == FindPlacedAsset("head_care", name)) {
			PlaceAsset("head_care", name);
		}
	}

	public void HideCare( string name )
	{
		RemoveAsset("head_care", name);
		// -1 keeps UpdateCare from hiding this icon again.
		_careTimers[name] = -1;
	}

	public void UpdateCare()
	{
		try
		{
			// Iterates a copy because HideCare writes _careTimers during the loop; timers more
			// than 2 time units old hide their icon, and any exception silently ends this frame's
			// check.
			foreach( KeyValuePair<string, float> t in new Dictionary<string, float>(_careTimers) )
			{
				if (t.Value > 0 && TimeManager.Instance.MasterSource.TotalTime - t.Value > 2)
					HideCare( t.Key );
			}
		}
		catch{}
	}
}
