/*
 * Wraps a UIGameEntity placed on a GridChunk, recording its tile position and the footprint size
 * copied from the entity at Init. Init reparents the entity under this object at the entity's
 * GetLocalPosY height, then calls InitOnGrid last.
 */
using UnityEngine;

public class GridObject : MonoBehaviour {

    int gridWidth;
    int gridHeight;

    UIGameEntity gameEntity;
    int gridX;
    int gridY;
    GridChunk gridChunk;

    public int GridX
    {
        get { return gridX; }
    }

    public int GridY
    {
        get { return gridY; }
    }

    public int Width
    {
        get { return gridWidth; }
    }

    public int Height
    {
        get { return gridHeight; }
    }

    public UIGameEntity UIGameEntity
    {
        get { return gameEntity; }
    }

    public GridChunk GridChunk
    {
        get { return gridChunk; }
    }

    public void Init(GridChunk chunk, int gx, int gy, UIGameEntity ge)
    {
        gridWidth = ge.Width;
        gridHeight = ge.Height;
        gridChunk = chunk;
        gridX = gx;
        gridY = gy;
        gameEntity = ge;
        gameEntity.transform.parent = gameObject.transform;        
        gameEntity.transform.localPosition = new Vector3(0.0f, ge.GetLocalPosY(), 0.0f);
        gameEntity.InitOnGrid();
    }

    public bool selectable;
}
