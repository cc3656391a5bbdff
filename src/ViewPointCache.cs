/*
 * Holds the per-LOD caches for one viewpoint id. Clearing empties each LOD's texture list before
 * dropping the LOD list itself.
 */
using System.Collections.Generic;

public class ViewPointCache
{
    //id загрузки
    public string id;
    //список кеширование
    public List<LodCache> lods = new List<LodCache>();
    //очищение
    public void DestroyTextures()
    {
        for (int i = 0; i < lods.Count; i++)
        {
            lods[i].DestroyTextures();
        }

        lods.Clear();
    }
}
