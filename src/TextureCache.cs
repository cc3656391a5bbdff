/// <summary>
/// Raw image bytes for one face and eye.
/// </summary>
public class TextureCache 
{
    //грань
    public int faceId;
    //глаз
    public int eye;
    //текстура
    public byte[] textureData;
}
