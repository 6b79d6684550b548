/*
 * Builds one square terrain tile of a networked world and keeps it in step with its neighbouring
 * tiles and with clients. On the server, CreateChunk places the tile from its coord and samples
 * WorldGeneration heights into a grid mesh. It then averages border normals with neighbour chunks,
 * points the material's snow height map at an orthographic camera's render texture, spawns
 * objects, and sends the coord to clients by RPC so they run the same CreateChunk. Added objects
 * are tracked in a flat list and a per-tag index that GetObjects reads. Height lookups index the
 * vertex list, so they need GenerateMesh to have run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
public class Chunk : NetworkBehaviour
{
	public MeshRenderer meshRenderer;
	public MeshFilter meshFilter;
	public MeshCollider meshCollider;
	public MeshFilter heightMapMeshFilter;
	public NavMeshSurface navMeshSurface;
	private GameObject navMeshLinkPrefab;

	[SyncVar] public ChunkCoord coord;
	public World world;
	public GameObject waterPlane;
	public GameObject splatMapBackground;
	public GameObject splatMapBackgroundRender;
	public GameObject splatCam;
	/// <summary>
	/// Holds the same text as the GameObject name, set in Awake and again in CreateChunk.
	/// </summary>
	[SyncVar] public string chunkName;

	/// <summary>
	/// Normals as RecalculateNormals produced them, before any border blending. Neighbours average
	/// against these, so a seam gets the mean of both unblended values whichever chunk blends
	/// first.
	/// </summary>
	private Vector3[] baseNormalValues;

	/// <summary>
	/// Local-space grid of (chunkWidth + 1)² vertices in rows of constant z; GetHeightValue indexes
	/// it as z * (chunkWidth + 1) + x.
	/// </summary>
	private List<Vector3> vertices = new List<Vector3>();
	private List<int> triangles = new List<int>();
	private List<Vector2> uvs = new List<Vector2>();
	private List<GameObject> objects = new List<GameObject>();
	/// <summary>
	/// Same objects as the flat list, grouped by tag; Untagged objects are kept only in the flat
	/// list.
	/// </summary>
	private Dictionary<string, List<GameObject>> tagObjects = new Dictionary<string, List<GameObject>>();

	private RenderTexture splatMapRenderTexture;
	public Texture2D snowTexture;

	private void Awake()
	{
		name = "(Chunk) Waiting to sync";
		chunkName = name;

		// One texel more than snowResolution per side; Start sizes the splat camera's view to
		// cover exactly these texels.
		splatMapRenderTexture = new RenderTexture(WorldData.snowResolution + 1, WorldData.snowResolution + 1, 0);
		splatCam.GetComponent<Camera>().targetTexture = splatMapRenderTexture;
		splatMapBackgroundRender.GetComponent<RawImage>().texture = splatMapRenderTexture;

	}
	private void Start()
	{
		waterPlane.transform.SetParent(transform);
		waterPlane.transform.localScale = new Vector3(0.2f * WorldData.chunkWidth, 1.0f, 0.2f * WorldData.chunkWidth);
		waterPlane.transform.localPosition = new Vector3(WorldData.chunkWidth / 2, WorldGeneration.waterLevel, WorldData.chunkWidth / 2);


		splatMapBackground.transform.SetParent(transform);
		splatMapBackground.transform.localPosition = new Vector3(WorldData.chunkWidth / 2, splatMapBackground.transform.localPosition.y, WorldData.chunkWidth / 2);

		splatMapBackgroundRender.transform.SetParent(transform);
		splatMapBackgroundRender.transform.localPosition = new Vector3(WorldData.chunkWidth / 2, splatMapBackgroundRender.transform.localPosition.y, WorldData.chunkWidth / 2);

		splatCam.transform.SetParent(transform);
		splatCam.transform.localPosition = new Vector3(WorldData.chunkWidth / 2.0f, splatCam.transform.localPosition.y, WorldData.chunkWidth / 2.0f);

		// Half the view height is half the chunk plus half a texel, so each of the snowResolution
		// + 1 texels spans chunkWidth / snowResolution. Example: chunkWidth 16 and snowResolution
		// 64 give 8 + 0.125 = 8.125, a view 16.25 wide, which is 65 texels of 0.25.
		splatCam.GetComponent<Camera>().orthographicSize = WorldData.chunkWidth / 2 + (float)WorldData.chunkWidth / WorldData.snowResolution / 2.0f;

		// Point filtering reads each snow texel without interpolating it with its neighbours.
		splatMapRenderTexture.filterMode = FilterMode.Point;

	}
	private void OnEnable()
	{
	}
	// Update is called once per frame
	void Update()
	{
	}

	/// <summary>
	/// Needs world and coord set beforehand. Parenting and positioning come before GenerateMesh
	/// because heights are sampled at world positions through the position property. When a client
	/// arrives here from the sync RPCs, only the mesh is built.
	/// </summary>
	public void CreateChunk()
	{
		if (world == null)
		{
			Debug.Log("(Chunk) Error: World is null!");
			return;
		}

		transform.SetParent(world.transform);
		transform.localPosition = new Vector3(coord.x * WorldData.chunkWidth, 0, coord.z * WorldData.chunkWidth);

		name = "Chunk " + coord.x + " " + coord.z;
		chunkName = name;

		GenerateMesh();

		if (isServer)
		{
			SpawnObjects();
			SyncChunkWithClients();
			world.CreateChunkCallback(this.gameObject);
		}
		
	}

	/// <summary>
	/// CreateMeshData fills the lists that CreateMesh turns into a Mesh, and DrawBaseSplatMap reads
	/// the mesh that CreateMesh assigned. The vertex, triangle and uv lists are appended to, not
	/// cleared.
	/// </summary>
	public void GenerateMesh()
	{
		CreateMeshData();
		CreateMesh();
		CreateSnowLayer();
		DrawBaseSplatMap();
	}

	private void CreateSnowLayer()
	{
		meshRenderer.material.EnableKeyword("_HeightMap");
		meshRenderer.material.EnableKeyword("_HeightStrength");
		meshRenderer.material.EnableKeyword("_HeightBase");

		meshRenderer.material.SetTexture("_HeightMap", splatMapRenderTexture);
		meshRenderer.material.SetFloat("_HeightStrength", WorldData.maxSnowHeight);
		meshRenderer.material.SetFloat("_HeightBase", 0.01f);

		// Don't calculate now. Use the formula! Then it'll be hassle-free (:
		float tiles = (1.0f / WorldData.chunkWidth);
		// Resultant texture tiling 
		Vector2 result = new Vector2(tiles, tiles);
		// UVs run from 0 to chunkWidth (see TextureChunk), so the 1 / chunkWidth scale above maps
		// the whole chunk onto one texture repeat. With chunkWidth 16, the far corner uv (16,16)
		// becomes (1,1); a zero offset keeps that repeat anchored at the chunk's origin corner.
		float tilesOffset = 0.0f;
		// Resultant texture offet
		Vector2 resultOffset = new Vector2(tilesOffset, tilesOffset);
		// Set the texture tiling
		meshRenderer.material.mainTextureScale = result;
		// Set the texture offset
		meshRenderer.material.mainTextureOffset = resultOffset;

	}

	private void DrawBaseSplatMap()
	{
		// Points the height-map filter at the mesh the terrain renders with.
		heightMapMeshFilter.mesh = meshFilter.mesh;
	}

	// Draws all rocks and mountain collisions.
	[ServerCallback]
	void SpawnObjects()
	{
		List<GameObject> prefabObjects = GetNearbyObjects();
		// Shadows the vertex field. These are world-space points, one per cell corner, leaving out
		// the far row and column (x, z < chunkWidth), with heights read from the mesh grid.
		List<Vector3> vertices = new List<Vector3>();

		for (int z = 0; z < WorldData.chunkWidth; z++)
		{
			for (int x = 0; x < WorldData.chunkWidth; x++)
			{
				vertices.Add(new Vector3(x, GetHeightValue(x, z), z) + position);
			}
		}

		// Each returned object must carry a ChunkObject. It is spawned on the network, then
		// parented and synced; AddObjectToChunk repeats the parenting and sync and then registers
		// it.
		List<GameObject> spawnObjects = WorldGeneration.TrySpawnObjects(vertices, prefabObjects, meshCollider);
		foreach (GameObject obj in spawnObjects)
		{
			ChunkObject chunkobj = obj.GetComponent<ChunkObject>();
			NetworkServer.Spawn(obj);
			obj.transform.SetParent(this.transform);
			chunkobj.SyncChunkObject();
			AddObjectToChunk(obj);
		}
	}

	/// <summary>
	/// Registers the object in the flat list and the tag index. Calling this twice for one object
	/// adds it twice to each.
	/// </summary>
	public void AddObjectToChunk(GameObject obj)
	{
		obj.transform.SetParent(this.transform);
		obj.GetComponent<ChunkObject>().SyncChunkObject();

		objects.Add(obj);

		AddObjectToTagList(obj);
	}
	
	/// <summary>
	/// Removes one occurrence from each list, and an absent object is ignored. The tag list is
	/// looked up by the object's current tag.
	/// </summary>
	public void RemoveObjectFromChunk(GameObject obj)
	{
		objects.Remove(obj);

		RemoveObjectFromTagList(obj);
	}

	private void AddObjectToTagList(GameObject obj)
	{
		if (obj.tag == "Untagged")
		{
			return;
		}

		// A tag's list is created the first time an object with that tag is added.
		if (!tagObjects.ContainsKey(obj.tag))
		{
			tagObjects[obj.tag] = new List<GameObject>();
		}

		tagObjects[obj.tag].Add(obj);
	}

	private void RemoveObjectFromTagList(GameObject obj)
	{
		if (obj.tag == "Untagged")
		{
			return;
		}

		if (!tagObjects.ContainsKey(obj.tag) || !tagObjects[obj.tag].Contains(obj))
		{
			return;
		}

		tagObjects[obj.tag].Remove(obj);
	}

	/// <summary>
	/// Flattens the objects of every non-null chunk returned by the world, plus this chunk's own
	/// objects. The list the world returned is extended in place with this chunk.
	/// </summary>
	private List<GameObject> GetNearbyObjects()
	{
		List<GameObject> prefabObjects = new List<GameObject>();
		List<GameObject> neighborChunks = world.GetNeighborChunks(coord);

		neighborChunks.Add(this.gameObject);

		foreach (GameObject obj in neighborChunks)
		{
			if (obj != null)
			{
				foreach (GameObject prefab in obj.GetComponent<Chunk>().objects)
				{
					prefabObjects.Add(prefab);
				}
			}
		
		}

		return prefabObjects;
	}

	/// <summary>
	/// Heights come from world positions (position plus local x, z), while vertices are stored in
	/// local space.
	/// </summary>
	void CreateMeshData()
	{
		int vertIndex = 0;
		for (int z = 0; z <= WorldData.chunkWidth; z++)
		{
			for (int x = 0; x <= WorldData.chunkWidth; x++)
			{
				float y = WorldGeneration.GenerateHeight(new Vector3(x, 0, z) + position);
				vertices.Add(new Vector3(x, y, z));
				
				vertIndex++;
			}
		}

		// tris is a cell's lower-left vertex index, and each cell adds two triangles from it, the
		// next vertex (+1), and the two above (+chunkWidth + 1, +chunkWidth + 2). The extra
		// increment after each row skips the row's last vertex, which starts no cell. Example,
		// chunkWidth 2: cell (0,0) gives 0,3,1 and 1,3,4, and row two starts at 3.
		int tris = 0;
		for (int z = 0; z < WorldData.chunkWidth; z++)
		{
			for (int x = 0; x < WorldData.chunkWidth; x++)
			{
				triangles.Add(tris + 0);
				triangles.Add(tris + WorldData.chunkWidth + 1);
				triangles.Add(tris + 1);
				triangles.Add(tris + 1);
				triangles.Add(tris + WorldData.chunkWidth + 1);
				triangles.Add(tris + WorldData.chunkWidth + 2);
				tris++;
			}
			tris++;
		}
	}

	private void CreateMesh()
	{
		// UVs are built first so their count matches the vertex count when assigned.
		TextureChunk();

		Mesh mesh = new Mesh();
		mesh.vertices = this.vertices.ToArray();
		mesh.triangles = this.triangles.ToArray();
		mesh.uv = this.uvs.ToArray();
		mesh.RecalculateNormals();
		meshFilter.mesh = mesh;

		// Snapshot taken before BlendNormalsV2 changes this mesh and its neighbours.
		baseNormalValues = new List<Vector3>(meshFilter.mesh.normals).ToArray();
		BlendNormalsV2();
		meshCollider.sharedMesh = meshFilter.mesh;
	}

	/// <summary>
	/// dimension is chunkWidth + 1 because the normal array is square, and (x, z) index the same
	/// row-major grid as the vertices.
	/// </summary>
	Vector3 GetNormal(int x, int z)
	{
		int dimension = (int)Mathf.Sqrt(meshFilter.mesh.normals.Length);
		int flatIndex = z * dimension + x;
		return meshFilter.mesh.normals[flatIndex];
	}

	/// <summary>
	/// Averages border normals with each existing neighbour and writes the result into both meshes.
	/// Every average uses the baseNormals of both sides. Edges are blended first; corners are then
	/// overwritten with an average over up to four chunks.
	/// </summary>
	private void BlendNormalsV2()
	{
		Vector3[] normals = meshFilter.mesh.normals;

		Vector2[] neighborEdgeDirections = new Vector2[] {
			new Vector2(-1, 0), new Vector2(1, 0),
			new Vector2(0, -1), new Vector2(0, 1),
		};

		Vector2[] neighborCornerDirections = new Vector2[] {
			new Vector2(-1, -1), new Vector2(-1, 1),
			new Vector2(1, -1), new Vector2(1, 1),
		};

		int normalCount = normals.Length;
		int edgeSize = (int)Mathf.Sqrt(normalCount);

		// Loop through each border edge and blend normals for every matching edge
		foreach (Vector2 dir in neighborEdgeDirections)
		{
			// dir.x is the x offset and dir.y the z offset of the neighbour.
			GameObject neighbor = world.GetNeighborChunk(coord, (int)dir.x, (int)dir.y);

			if (neighbor != null)
			{
				// For every edge, find first index and increment amount based off the neighbor's direction
				int index = (dir.x != 0 ? (dir.x == -1 ? 0 : edgeSize - 1) :
					(dir.y == -1 ? 0 : normalCount - edgeSize));

				// Walking a column steps a whole row (edgeSize); walking a row steps 1.
				int indexIncrease = (dir.x != 0 ? edgeSize : 1);

				Chunk chunk = neighbor.GetComponent<Chunk>();

				Vector3[] chunkNormals = chunk.meshFilter.mesh.normals;

				// The neighbour's matching edge is its opposite side. Example, chunkWidth 16
				// (edgeSize 17, 289 normals) and dir (1,0): this chunk walks 16, 33 … 288 and the
				// neighbour 0, 17 … 272. For dir (0,1), 272…288 is paired with 0…16, stepping 1.
				int chunkIndex = (dir.x != 0 ? (-dir.x == -1 ? 0 : edgeSize - 1) :
					(-dir.y == -1 ? 0 : normalCount - edgeSize));

				for (int k = 0, i = index, j = chunkIndex;
					k < edgeSize;
					k++, i += indexIncrease, j += indexIncrease)
				{
					Vector3 blend = (baseNormals[i] + chunk.baseNormals[j]) / 2;
					normals[i] = blend;
					chunkNormals[j] = blend;
				}

				chunk.meshFilter.mesh.SetNormals(chunkNormals);
			}
		}

		foreach (Vector2 dir in neighborCornerDirections)
		{
			GameObject neighbor = world.GetNeighborChunk(coord, (int)dir.x, (int)dir.y);
			GameObject neighborAdjacent1 = world.GetNeighborChunk(coord, 0, (int)dir.y);
			GameObject neighborAdjacent2 = world.GetNeighborChunk(coord, (int)dir.x, 0);
			// A corner is blended only when the diagonal chunk exists along with at least one
			// chunk sharing an edge with it. totalNeighbors counts this chunk, the diagonal, and
			// whichever of those are present.
			if (neighbor != null)
			{
				if (neighborAdjacent1 != null || neighborAdjacent2 != null)
				{
					int totalNeighbors = 2 + (neighborAdjacent1 != null ? 1 : 0) + (neighborAdjacent2 != null ? 1 : 0);

					int index = (dir.y == -1 ? 0 : normalCount - edgeSize) +
						(dir.x == -1 ? 0 : edgeSize - 1);

					Chunk chunk = neighbor.GetComponent<Chunk>();
					Chunk chunk2 = neighborAdjacent1 ? neighborAdjacent1.GetComponent<Chunk>() : null;
					Chunk chunk3 = neighborAdjacent2 ? neighborAdjacent2.GetComponent<Chunk>() : null;

					Vector3[] chunkNormals = chunk.meshFilter.mesh.normals;
					Vector3[] chunk2Normals = chunk2 != null ? chunk2.meshFilter.mesh.normals : null;
					Vector3[] chunk3Normals = chunk3 != null ? chunk3.meshFilter.mesh.normals : null;

					// Example, dir (1,1) and chunkWidth 16: this chunk's corner is 288, the
					// diagonal's is 0, the neighbour at (0,+1) uses 16 and the one at (+1,0) uses
					// 272. With all four present, the blend is their summed base normals divided
					// by 4.
					int chunkIndex = (dir.y == 1 ? 0 : normalCount - edgeSize) + (dir.x == 1 ? 0 : edgeSize - 1);
					int chunk2Index = (dir.y == 1 ? 0 : normalCount - edgeSize) + (dir.x == -1 ? 0 : edgeSize - 1);
					int chunk3Index = (dir.y == -1 ? 0 : normalCount - edgeSize) + (dir.x == 1 ? 0 : edgeSize - 1);
					// A missing adjacent chunk adds a zero vector and is also left out of
					// totalNeighbors, so the divisor matches the number of real terms.
					Vector3 blend = (baseNormals[index] + chunk.baseNormals[chunkIndex] + (chunk2Normals != null ? chunk2.baseNormals[chunk2Index] : new Vector3(0, 0, 0))
						+ (chunk3Normals != null ? chunk3.baseNormals[chunk3Index] : new Vector3(0, 0, 0))) / totalNeighbors;
					normals[index] = blend;
					chunkNormals[chunkIndex] = blend;

					chunk.meshFilter.mesh.SetNormals(chunkNormals);

					if (chunk2Normals != null)
					{
						chunk2Normals[chunk2Index] = blend;
						chunk2.meshFilter.mesh.SetNormals(chunk2Normals);
					}

					if (chunk3Normals != null)
					{
						chunk3Normals[chunk3Index] = blend;
						chunk3.meshFilter.mesh.SetNormals(chunk3Normals);

					}

				}
			}
		}

		// This chunk's array holds every edge and corner blend and is written back once here.
		meshFilter.mesh.SetNormals(normals);
	}

	/// <summary>
	/// Returns this chunk's unblended normals on the side facing offset (x, z). It gives an empty
	/// array for (0,0) or any offset beyond ±1, and one corner normal for a diagonal. Otherwise it
	/// returns edgeSize normals in BlendNormalsV2's walking order; for example (0,-1) yields
	/// indices 0 to edgeSize-1, the z = 0 row.
	/// </summary>
	public Vector3[] GetEdgeNormals(int x, int z)
	{
		if ((x == 0 && z == 0) || (Mathf.Abs(x) > 1 || Mathf.Abs(z) > 1))
		{
			return new Vector3[] { };
		}

		int normalCount = baseNormals.Length;
		int edgeSize = (int)Mathf.Sqrt(baseNormals.Length);
		if (x != 0 && z != 0)
		{
			return new Vector3[] { baseNormals[(z == -1 ? 0 : normalCount - edgeSize) + (x == -1 ? 0 : edgeSize - 1)] };
		}

		Vector3[] neighborNormals = new Vector3[edgeSize];
		int index = (x != 0 ? (x == -1 ? 0 : edgeSize - 1) : (z == -1 ? 0 : normalCount - edgeSize));
		int indexIncrease = (x != 0 ? edgeSize : 1);

		for (int i = 0; i < edgeSize; i++)
		{
			neighborNormals[i] = baseNormals[index];
			index += indexIncrease;
		}

		return neighborNormals;

	}

	/// <summary>
	/// For each neighbour, averages this chunk's facing edge with the neighbour's opposite edge.
	/// This side reads a working copy that earlier neighbours may already have changed; the
	/// neighbour side reads its baseNormals. dirX is tested before dirZ, and a zero offset logs an
	/// error and pairs index 0.
	/// </summary>
	private void BlendNormals()
	{
		Vector3[] normals = new List<Vector3>(this.baseNormals).ToArray();
		foreach (GameObject neighbor in world.GetNeighborChunks(coord))
		{
			if (neighbor != null)
			{
				Chunk chunk = neighbor.GetComponent<Chunk>();
				int dirX = chunk.coord.x - coord.x;
				int dirZ = chunk.coord.z - coord.z;
				Vector3[] neighborNormals = new List<Vector3>(chunk.baseNormals).ToArray();

				int dimension = (int)Mathf.Sqrt(meshFilter.mesh.normals.Length);
				for (int i = 0; i < dimension; i++)
				{
					int x = 0, z = 0;
					int chunkX = 0, chunkZ = 0;
					if (dirX == 1)
					{
						x = dimension - 1;
						chunkX = 0;
						z = i;
						chunkZ = i;
					}
					else if (dirX == -1)
					{
						x = 0;
						chunkX = dimension - 1;
						z = i;
						chunkZ = i;
					}
					else if (dirZ == 1)
					{
						x = i;
						chunkX = i;
						z = dimension - 1;
						chunkZ = 0;
					}
					else if (dirZ == -1)
					{
						x = i;
						chunkX = i;
						z = 0;
						chunkZ = dimension - 1;
					}
					else
					{
						Debug.Log("(Chunk) Error in getting neighbors");
					}
					int index = z * dimension + x;
					int chunkIndex = chunkZ * dimension + chunkX;
					Vector3 baseN = normals[index];
					Vector3 chunkN = neighborNormals[chunkIndex];

					float blendX = (baseN.x + chunkN.x) / 2.0f;
					float blendY = (baseN.y + chunkN.y) / 2.0f;
					float blendZ = (baseN.z + chunkN.z) / 2.0f;
					Vector3 blend = new Vector3(blendX, blendY, blendZ);
					normals[index] = blend;
					neighborNormals[chunkIndex] = blend;
				}

				chunk.meshFilter.mesh.SetNormals(neighborNormals);
			}
		}

		meshFilter.mesh.SetNormals(normals);
	}

	void BlendNormalValue(int x, int z)
	{

	}

	void BlendNormalsCorners()
	{

	}

	/// <summary>
	/// UVs are each vertex's local x and z, so they span 0 to chunkWidth.
	/// </summary>
	void TextureChunk()
	{
		for (int i = 0; i < vertices.Count; i++)
		{
			uvs.Add(new Vector2(vertices[i].x, vertices[i].z));
		}
	}

	public bool isActive
	{
		get { return gameObject.activeSelf; }
		set { gameObject.SetActive(value); }
	}
	/// <summary>
	/// World position of the chunk, which CreateMeshData and SpawnObjects add to local grid
	/// offsets.
	/// </summary>
	public Vector3 position
	{
		get
		{
			return gameObject.transform.position;
		}
	}

	/// <summary>
	/// Read-only from outside; CreateMesh sets the backing field directly.
	/// </summary>
	public Vector3[] baseNormals
	{
		get { return baseNormalValues; }
		private set { baseNormalValues = value; }
	}

	/// <summary>
	/// Height of the grid vertex at local (x, z), each in 0..chunkWidth. Example, chunkWidth 16 and
	/// (2, 3): index 3 * 17 + 2 = 53.
	/// </summary>
	public float GetHeightValue(int x, int z)
	{
		return vertices[z * (WorldData.chunkWidth + 1) + x].y;
	}

	/// <summary>
	/// Casts a ray down from 5 units above the grid vertex at the truncated (x, z), over 10 units,
	/// returning the hit height or -1 on a miss. x and z serve both as grid indices and as the
	/// ray's world coordinates.
	/// </summary>
	public float GetHeightValue(float x, float z)
	{

		Vector3 startPos = new Vector3(x, GetHeightValue((int)x, (int)z) + 5, z);
		RaycastHit hit;
		float distance = 10.0f;
		int layerMask = 3;
		Ray downRay = new Ray(startPos, -Vector3.up);

		// Ray-cast down until it hits the ground and returns the point
		if (Physics.Raycast(downRay, out hit, distance, layerMask))
		{
			return hit.point.y;
		}

		return -1;
	}

	/// <summary>
	/// Each client receiving this runs CreateChunk from the sent coord.
	/// </summary>
	[Server]
	public void SyncChunkWithClients()
	{
		RpcSyncChunk(coord);
	}

	/// <summary>
	/// Same as SyncChunkWithClients, but for one connection only.
	/// </summary>
	[Server]
	public void SyncChunkWithTarget(NetworkConnection connection)
	{
		TargetSyncChunk(connection, coord);
	}

	[TargetRpc]
	private void TargetSyncChunk(NetworkConnection connection, ChunkCoord newCoord)
	{
		// A host is also a client and has already built the chunk, so it stops here.
		if (isServer)
		{
			return;
		}

		coord = newCoord;
		world = GameObject.Find("World").GetComponent<World>();
		if (world == null)
		{
			Debug.LogError("(Client) Error: World is null! (" + name + ")");
			return;
		}

		CreateChunk();
		// On a client, CreateChunk skips its server-only block, so the world callback is made here
		// instead.
		world.CreateChunkCallback(this.gameObject);
	}

	[ClientRpc]
	private void RpcSyncChunk(ChunkCoord newCoord)
	{
		if (isServer)
		{
			return;
		}

		coord = newCoord;
		world = GameObject.Find("World").GetComponent<World>();
		if (world == null)
		{
			Debug.LogError("(Client) Error: World is null! (" + name + ")");
			return;
		}

		CreateChunk();
		world.CreateChunkCallback(this.gameObject);
	}

	/// <summary>
	/// The default "none" returns the live internal list, and a known tag returns its live tag
	/// list, so edits by callers change the chunk. An unknown tag, including Untagged, yields a new
	/// empty list.
	/// </summary>
	public List<GameObject> GetObjects(string tag = "none")
	{
		if (objects == null || tagObjects == null)
		{
			return new List<GameObject>();
		}
		
		if (tag == "none")
		{
			return objects;
		}

		if (!tagObjects.ContainsKey(tag))
		{
			return new List<GameObject>();
		}

		return tagObjects[tag];
	}
}

public struct ChunkCoord
{
	public int x;
	public int z;

	public ChunkCoord(int thisX, int thisZ)
	{
		x = thisX;
		z = thisZ;
	}

	/// <summary>
	/// Text key "x,z"; for example (3, -2) gives "3,-2".
	/// </summary>
	public string Key
	{
		get
		{
			return x + ","+  z;
		}
	}

	/// <summary>
	/// Compares field by field with default, so the real coordinate (0, 0) also counts as null.
	/// </summary>
	public bool IsNull()
	{
		return Equals(default(ChunkCoord));
	}
}
