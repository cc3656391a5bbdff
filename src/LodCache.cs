/*
 * Groups the cached face textures of one level of detail under an integer id.
 */
using System.Collections.Generic;

public class LodCache
{
    //индекс загрузки
    public int id;
    //список кеширования
    public List<TextureCache> textures = new List<TextureCache>();
    //очищение
    public void DestroyTextures()
    {
        textures.Clear();
    }  
}
