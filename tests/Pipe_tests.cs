/*
 * Runs two `Pipe` objects against each other over a real named pipe, one as server and one as
 * client. Each test uses a fresh GUID-based pipe name so runs cannot collide. The first test runs
 * the client on a task while the current thread acts as server, because `Listen`, `Connect` and
 * `Exchange_version` each wait for the other end. The second test calls both ends from one thread:
 * it shows that a call which timed out leaves its pending wait to be finished by the next call,
 * and that two packets sent back to back are received separately. The last test checks the error
 * entry logged for a null stream.
 */
using System;
using System.IO.Pipes;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace Padding_remover.Tests
{
    public class Pipe_tests
    {
        // A plain test that blocks on the client's task: as an async test it hung under Mono.
        [Fact]
        public void Server_and_client_exchange_versions_and_packets()
        {
            string name = "Padding_remover_" + Guid.NewGuid().ToString("N");
            ListBox server_entries = new ListBox();
            ListBox client_entries = new ListBox();
            // DEBUG unchecked, as at the program's start: logging each packet from these threads
            // would take part of the 50 ms that Exchange_version waits for the other end.
            Pipe server = new Pipe(new Log(new Control(), server_entries, null, null, null, new CheckBox()));
            Pipe client = new Pipe(new Log(new Control(), client_entries, null, null, null, new CheckBox()));

            using (NamedPipeServerStream server_socket = new NamedPipeServerStream(name))
            using (NamedPipeClientStream client_socket = new NamedPipeClientStream(name))
            {
                // The client's blocking calls run on another thread. The server's own calls below
                // provide the other end they wait for.
                Task<byte[]> client_side = Task.Run(() =>
                {
                    byte[] wire = new byte[8];
                    int read_bytes = 0;

                    Assert.True(client.Connect(client_socket, 5000));
                    Assert.True(client.Exchange_version(client_socket));
                    // `Read` may return fewer bytes than asked for, so the loop continues until
                    // all eight bytes of the server's packet are in.
                    while (read_bytes < wire.Length)
                    {
                        read_bytes += client_socket.Read(wire, read_bytes, wire.Length - read_bytes);
                    }
                    // Sent only after the raw read, so the server's `Receive_packet` gets this
                    // packet and not leftover bytes.
                    Assert.True(client.Send_packet(Pipe.Packet_type.PING, 2, new byte[] { 0xAB, 0xCD }, client_socket));
                    return wire;
                });

                Pipe.Packet_type type = Pipe.Packet_type.NAK;
                uint payload_length = 0;
                byte[] buffer = null;

                Assert.True(server.Listen(server_socket, 5000));
                Assert.True(server.Exchange_version(server_socket));
                Assert.True(server.Send_packet(Pipe.Packet_type.USER_DATA, 3, new byte[] { 1, 2, 3 }, server_socket));
                // The buffer holds a five-byte header followed by the payload, so the payload is
                // found by skipping 5 and taking `payload_length` bytes.
                Assert.True(server.Receive_packet(ref type, ref payload_length, ref buffer, server_socket, 5000));

                // Reading `Result` waits for the client task, and it rethrows any assertion that
                // failed on that thread.
                Assert.Equal(new byte[] { 253, 0, 0, 0, 3, 1, 2, 3 }, client_side.Result);
                Assert.Equal(Pipe.Packet_type.PING, type);
                Assert.Equal(new byte[] { 0xAB, 0xCD }, buffer.Skip(5).Take((int)payload_length));
                // The version exchange logs the same line on both ends.
                Assert.Contains("[INFO]Pipe.Show_version() : Server : v1.0.0, Client : v1.0.0", server_entries.Items.Cast<string>());
                Assert.Contains("[INFO]Pipe.Show_version() : Server : v1.0.0, Client : v1.0.0", client_entries.Items.Cast<string>());

                server.Close(server_socket);
                client.Close(client_socket);
                Assert.False(server_socket.IsConnected);
                Assert.False(client_socket.IsConnected);
            }
        }

        [Fact]
        public void Timed_out_calls_are_taken_up_again_and_back_to_back_packets_stay_apart()
        {
            string name = "Padding_remover_" + Guid.NewGuid().ToString("N");
            // Passing null leaves these pipes with no log at all.
            Pipe server = new Pipe(null);
            Pipe client = new Pipe(null);
            Pipe.Packet_type type = Pipe.Packet_type.NAK;
            uint payload_length = 0;
            byte[] buffer = null;

            using (NamedPipeServerStream server_socket = new NamedPipeServerStream(name))
            using (NamedPipeClientStream client_socket = new NamedPipeClientStream(name))
            {
                // No client exists yet, so this wait times out and returns false.
                Assert.False(server.Listen(server_socket, 10));
                Assert.True(client.Connect(client_socket, 1000));
                // After the earlier timeout, this call completes the connection that the client
                // has just made.
                Assert.True(server.Listen(server_socket, 1000));

                Assert.True(client.Send_packet(Pipe.Packet_type.PING, 1, new byte[] { 7 }, client_socket));
                Assert.True(client.Send_packet(Pipe.Packet_type.USER_DATA, 2, new byte[] { 8, 9 }, client_socket));
                // Both packets are already queued. Each `Receive_packet` must return exactly one
                // of them, in the order they were sent.
                Assert.True(server.Receive_packet(ref type, ref payload_length, ref buffer, server_socket, 1000));
                Assert.Equal(Pipe.Packet_type.PING, type);
                Assert.Equal(new byte[] { 7 }, buffer.Skip(5).Take((int)payload_length));
                Assert.True(server.Receive_packet(ref type, ref payload_length, ref buffer, server_socket, 1000));
                Assert.Equal(Pipe.Packet_type.USER_DATA, type);
                Assert.Equal(new byte[] { 8, 9 }, buffer.Skip(5).Take((int)payload_length));

                // Nothing sent: the call times out, and its pending read gets the next packet.
                Assert.False(server.Receive_packet(ref type, ref payload_length, ref buffer, server_socket, 50));
                // A packet may have no payload: a length of 0 with a null array.
                Assert.True(client.Send_packet(Pipe.Packet_type.DISCONNECT, 0, null, client_socket));
                Assert.True(server.Receive_packet(ref type, ref payload_length, ref buffer, server_socket, 1000));
                Assert.Equal(Pipe.Packet_type.DISCONNECT, type);
            }
        }

        [Fact]
        public void A_null_stream_fails_with_an_error_entry()
        {
            ListBox entries = new ListBox();
            Pipe pipe = new Pipe(new Log(new Control(), entries, null, null, null, null));

            // The null stream is handled by returning false with a single ERROR entry, and no
            // exception escapes.
            Assert.False(pipe.Connect(null, 10));

            Assert.Equal("[ERROR]Pipe.Connect() : Failed!!!!! (0xFFFFFFFF) : Invalid arg.", Assert.Single(entries.Items.Cast<string>()));
        }
    }
}
