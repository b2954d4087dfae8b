/*
 * Represents one rectangular chunk of a tile grid, backed by a GridStatic whose placeableTiles
 * array stores one flag per tile in row-major order; a true flag means blocked, and
 * LogNumOpenTiles counts false flags as open. It keeps separate lists of the monsters and
 * structures placed on it, filled by PlaceOnGrid and emptied by RemoveFromGrid or ClearGrid. Chunk
 * tile coordinates are converted to and from world offsets using the owning Grid's tile size. On
 * Start the chunk centers itself under its parent transform.
 */
using UnityEngine;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using Game.Shared;
using Game;

public class GridChunk : MonoBehaviour
{
    public enum TileStatus { Open = 0, Occupied = 1, Disabled = 2 }

    public Grid owner;
    public float sortingMod;
    #region Member Properties
    public Game.GridStatic GridData;

    [ShowInInspector]
    public int chunkId { get { return GridData.gridId; } }
    /// <summary>
    /// Both dimensions read as 0 without GridData, so blocked then treats every x as out of range.
    /// </summary>
    public int gridWidth { get { return (GridData) !=null ? GridData.width : 0; } }
    public int gridHeight { get { return (GridData) != null ? GridData.height : 0; } }

    public bool GetTileByIndex(int index)
    {
        // Has no bounds check of its own; callers validate the index with IsTileIndexValid first.
        return GridData.placeableTiles[index];
    }

    public void SetTileByIndex(int index, bool value)
    {
        GridData.placeableTiles[index] = value;
    }

    public bool IsTileIndexValid(int index)
    {
        return GridData != null && index >= 0 && index < GridData.placeableTiles.Length;
    }

    private List<UIMonster> gridMonsters;
    public List<UIMonster> GridMonsters
    {
        get { return gridMonsters; }
    }

    private List<UIStructure> gridStructures;
    public List<UIStructure> GridStructures
    {
        get { return gridStructures; }
    }

    void Start()
    {
        Center();
    }

    void Awake()
    {
        // Both lists are created in Awake, so PlaceOnGrid and RemoveFromGrid need Awake to have
        // run.
        gridMonsters = new List<UIMonster>();
        gridStructures = new List<UIStructure>();
    }

    public Grid Owner
    {
        get
        {
            if (owner != null)
            {
                return owner;
            }
            else if (transform.parent != null)
            {
                // Falls back to a Grid on the parent when the serialized owner is unset.
                return transform.parent.gameObject.GetComponent<Grid>();
            }
            return null;
        }
    }
    #endregion

    #region Grid Helpers
    /// <summary>
    /// Tiles are stored row-major, so on a width-10 grid (3, 2) maps to index 23. Out-of-range
    /// coordinates count as blocked, including an x past the row end or below zero.
    /// </summary>
    public bool blocked(int gridX, int gridY)
    {
        if (gridX < 0 || gridX >= gridWidth)
        {
            return true;
        }

        // y has no separate check: on a 10 by 5 chunk, (3, 5) gives index 53, which fails
        // IsTileIndexValid against 50 tiles, and a negative y gives a negative index; both count
        // as blocked.
        int index = gridY * (int)gridWidth + gridX;

        if (IsTileIndexValid(index))
        {
            return GetTileByIndex(index);
        }

        return true;
    }

    public void PlaceOnGrid(GridObject go)
    {
        // Only monsters and structures are tracked; other entity types are placed without being
        // listed.
        switch (go.UIGameEntity.Type)
        {
            case EntityType.MONSTER:
                gridMonsters.Add(go.UIGameEntity.GetComponent<UIMonster>());
                break;
            case EntityType.STRUCTURE:
                gridStructures.Add(go.UIGameEntity.GetComponent<UIStructure>());
                break;
            default:
                break;
        }
    }

    public UIGameEntity RemoveFromGrid(UIGameEntity gameEntity)
    {
        if (gameEntity == null)
        {
            return null;
        }

        switch (gameEntity.Type)
        {
            case EntityType.MONSTER:
                gridMonsters.Remove(gameEntity.GetComponent<UIMonster>());
                break;
            case EntityType.STRUCTURE:
                gridStructures.Remove(gameEntity.GetComponent<UIStructure>());
                break;
            default:
                break;
        }

        UIGameEntity returnEntity = gameEntity;
        GridObject gameObject = gameEntity.GridObj;

        // The entity is moved under the chunk before its GridObject wrapper is destroyed, because
        // Unity destroys children together with their parent.
        returnEntity.transform.parent = gameEntity.GridObj.GridChunk.transform;
        Destroy(gameObject.gameObject);
        return returnEntity;
    }

    public void Center()
    {
        if (transform.parent != null)
        {
            Transform p = transform.parent.transform;
            // Shifts the chunk by half its tile counts on x and z; for a 10 by 6 chunk under a
            // parent at the origin this gives (-5, 0, -3).
            gameObject.transform.position = new Vector3(
                p.position.x - gridWidth / 2f,
                p.position.y,
                p.position.z - gridHeight / 2f);
        }
    }

    void LogNumOpenTiles()
    {
        int num = 0;
        // Counts false flags as open tiles across all width times height entries.
        for (int i = 0; i < gridWidth * gridHeight; i++)
        {
            if (!GetTileByIndex(i))
            {
                ++num;
            }
        }

        Debug.Log("\"" + gameObject.name + "\" Num Open Tiles: " + num);
        Debug.Log("% Open: " + (float)(((float)num / (float)(gridWidth * gridHeight))));
    }

    public void ClearGrid()
    {
        gridMonsters.Clear();
        gridStructures.Clear();
    }

    public Vector3 chunkToWorldCoords(int gridX, int gridY)
    {
        Vector3 cellOffset = Vector3.zero;
        // Returns only the offset from the chunk origin, without adding the chunk's position; with
        // 2 by 2 tiles, (3, 1) gives (6, 0, 2).
        cellOffset.x += gridX * owner.tileWidth;
        cellOffset.z += gridY * owner.tileHeight;
        return cellOffset;
    }

    public Vector2 worldToChunkCoords(Vector3 worldCoordinates)
    {
        Vector3 positionOffset = worldCoordinates - gameObject.transform.position;
        // The int cast truncates toward zero, so a point half a tile before the origin maps to 0,
        // not -1.
        int gridX = (int)(positionOffset.x / owner.tileWidth);
        int gridY = (int)(positionOffset.z / owner.tileHeight);
        return new Vector2(gridX, gridY);
    }
    #endregion
}
