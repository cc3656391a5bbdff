/*
 * Round-trips ClientMessage and ServerMessage through their Serialize and Deserialize pairs and
 * checks which fields each message type carries.
 */
using Assets.Scripts;
using Xunit;

public class MessageTests
{
    [Fact]
    public void ClientMessageOfTypeOneCarriesViewpointAndRotation()
    {
        // Type 1 writes the viewpoint id and all four rotation values, and each comes back
        // unchanged.
        var sent = new ClientMessage { MessageType = 1, Identifier = "phone", ViewpointId = 7, RotationX = 0.1f, RotationY = 0.2f, RotationZ = 0.3f, RotationW = 0.9f };
        var read = ClientMessage.Deserialize(sent.Serialize());
        Assert.Equal((1, "phone", 7, 0.1f, 0.2f, 0.3f, 0.9f), (read.MessageType, read.Identifier, read.ViewpointId, read.RotationX, read.RotationY, read.RotationZ, read.RotationW));
    }

    [Fact]
    public void ClientMessageOfAnotherTypeEndsAfterItsIdentifier()
    {
        var sent = new ClientMessage { MessageType = 2, Identifier = "phone", ViewpointId = 7 };
        byte[] bytes = sent.Serialize();
        var read = ClientMessage.Deserialize(bytes);
        // Type 2 writes ten bytes in all, five of them for "phone". ViewpointId is left out and
        // reads back as 0.
        Assert.Equal(4 + 1 + 5, bytes.Length);
        Assert.Equal((2, "phone", 0), (read.MessageType, read.Identifier, read.ViewpointId));
    }

    [Fact]
    public void ServerMessageRoundTrips()
    {
        var read = ServerMessage.Deserialize(new ServerMessage { MessageType = 3, IPAddress = "127.0.0.1", PortNum = 8080 }.Serialize());
        Assert.Equal((3, "127.0.0.1", 8080), (read.MessageType, read.IPAddress, read.PortNum));
    }
}
