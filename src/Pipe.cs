/*
 * Frames typed packets over named pipes for either end of a connection, which goes through Listen
 * or Connect, then Exchange_version, then Send_packet and Receive_packet, then Close. Each packet
 * is a one-byte type, a four-byte big-endian payload length and the payload. Sending writes a
 * packet in one call; receiving builds it from several reads against a deadline. A wait or read
 * that outlasts its timeout is kept in instance fields with the bytes read so far. The next Listen
 * or receive on the same instance takes it up, and Close drops it. Errors go to an optional Log
 * and come back as false.
 */
using System;
using System.IO.Pipes;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Padding_remover
{
    /// <summary>
    /// An instance holds at most one pending listen, one pending read and one partial packet. These
    /// fields are not tied to a stream, so the next Listen or receive on this instance takes them
    /// up whatever stream it is passed.
    /// </summary>
    class Pipe
    {
        // Packet type identifiers
        public enum Packet_type
        {
            /// <summary>
            /// A member is written as the single first byte of a packet, so its value must stay
            /// within 0 to 255. A received byte with no member here still converts to this type and
            /// shows in logs as its number.
            /// </summary>
            EXCHANGE_VERSION        = 0,
            EXCHANGE_VERSION_ACK    = 1,
            PING                    = 252,
            USER_DATA               = 253,
            DISCONNECT              = 254,
            NAK                     = 255,
        }

        // NAK reason
        public enum Nak_reason
        {
            UNKNOWN                 = 0x0,
            INCOMPATIBLE_VERSION    = 0x1,
        }

        // Version
        public const int DEF_PIPE_VER = 1024;

        // Log
        private Log log = null;

        // A wait or read still pending when a call timed out, and the bytes of the packet read so
        // far, which the next call on this end takes up again
        private Task listen_task = null;
        /// <summary>
        /// The pending read was started on rx_buffer at offset rx_read_bytes, so the two are kept
        /// and restored together; the read fills the same array that the next call resumes with.
        /// </summary>
        private Task<int> rx_task = null;
        private byte[] rx_buffer = null;
        /// <summary>
        /// Counts bytes already held in rx_buffer, header included.
        /// </summary>
        private int rx_read_bytes = 0;
        /// <summary>
        /// Parsed from bytes 1 to 4 once at least five bytes are in, and used to size the next
        /// read, so it stays valid only alongside rx_buffer.
        /// </summary>
        private UInt32 rx_payload_length = 0;

        /// <summary>
        /// One type byte plus four length bytes gives 5. Every offset into a packet array is
        /// shifted by this, including where the payload sits in the buffer Receive_packet returns.
        /// </summary>
        public readonly byte DEF_PIPE_HEADER_LENGTH = sizeof(byte) + sizeof(uint);
        // Exception codes
        /// <summary>
        /// These codes are only passed to Log.Make_error as error identifiers; no method throws
        /// them or returns them.
        /// </summary>
        public readonly uint DEF_PIPE_CONNECT_ERROR = 0xffffffff;
        public readonly uint DEF_PIPE_LISTEN_ERROR = 0xfffffffe;
        public readonly uint DEF_PIPE_SEND_ERROR = 0xfffffffd;
        public readonly uint DEF_PIPE_RECEIVE_ERROR = 0xfffffffc;
        public readonly uint DEF_PIPE_EXCHANGE_VERSION_ERROR = 0xfffffffb;

        /*
        packet structure
        | offset [Byte] | length [Byte] | content                                                                 |
        |0x00           |0x01           |packet type                                                              |
        |0x01           |sizeof(uint)   |payload length (network byte order)                                      |
        |0x05           |payload length |payload                                                                  |
        */

        // Constructor
        public Pipe(Log log)
        {
            // log may be null; every logging path checks it, so a Pipe without a log runs silently
            // and builds empty error strings.
            this.log = log;
        }

        // Client (connection)
        public bool Connect(NamedPipeClientStream client_socket, int timeout_ms)
        {
            string detailed_error_msg = "";

            // A null stream falls through to the error label below and is logged like a failed
            // connect. In this method a timeout is the only failure returned without a log entry.
            if (client_socket == null)
            {
                detailed_error_msg = "Invalid arg.";
            }
            else
            {
                try
                {
                    // Blocking function
                    client_socket.Connect(timeout_ms);
                }
                catch (TimeoutException)
                {
                    // Not an error
                    return false;
                }
                catch (Exception e)
                {
                    detailed_error_msg = e.Message;
                    goto error;
                }

                return true;
            }

            error:
            Pipe_log(Get_function_name(), Pipe_make_error("Failed!!!!!", DEF_PIPE_CONNECT_ERROR, detailed_error_msg), Log.Level.ERROR);
            return false;
        }

        // Server (connection)
        public bool Listen(NamedPipeServerStream server_socket, int timeout_ms)
        {
            string detailed_error_msg = "";

            // Set time to retry
            DateTime stop_time_of_retry = DateTime.Now;

            // A null stream skips the try block and falls through to the error label, so it is
            // logged with "Invalid arg.".
            if (server_socket == null)
            {
                detailed_error_msg = "Invalid arg.";
            }
            else
            {
                try
                {
                    // A negative timeout blocks until a client connects. Zero or more polls an
                    // asynchronous wait every 5 ms until timeout_ms has passed since entry.
                    if (timeout_ms < 0)
                    {
                        server_socket.WaitForConnection();
                    }
                    else
                    {
                        // Asynchronous function. A wait left pending by a timed-out call is taken up
                        // again rather than started a second time on the same stream.
                        listen_task = listen_task ?? server_socket.WaitForConnectionAsync();
                        // The check comes before the sleep, so a timeout of 0 still looks once.
                        // With timeout_ms 20 the wait is checked at about 0, 5, 10 and 15 ms.
                        do
                        {
                            // Connected or failed?
                            if (listen_task.IsCompleted)
                            {
                                break;
                            }

                            // Sleep
                            System.Threading.Thread.Sleep(5);
                        } while (stop_time_of_retry.AddMilliseconds(timeout_ms) > DateTime.Now);

                        // Listen error
                        if (listen_task.IsCompleted == false)
                        {
                            // A timeout returns false without logging and leaves listen_task set,
                            // so the next Listen on this instance keeps waiting on the same
                            // connection request.
                            return false;
                        }

                        // A failed wait throws here, so it is logged below and not taken for a
                        // timeout.
                        listen_task.GetAwaiter().GetResult();
                        // Cleared only after a completed wait, so the next Listen starts a new
                        // one.
                        listen_task = null;
                    }
                }
                catch (Exception e)
                {
                    // Cleared so that a wait which failed is not taken up again by the next call.
                    listen_task = null;
                    detailed_error_msg = e.Message;
                    goto error;
                }

                return true;
            }

            error:
            Pipe_log(Get_function_name(), Pipe_make_error("Failed!!!!!", DEF_PIPE_LISTEN_ERROR, detailed_error_msg), Log.Level.ERROR);
            return false;
        }

        // Packet (TX)
        public bool Send_packet(Packet_type type, uint payload_length, byte[] payload, NamedPipeServerStream server_socket)
        {
            // Do not use NamedPipeServerStream::WriteAsync and NamedPipeClientStream::WriteAsync because packet may be separated if payload length is long.
            // Ref : https://social.msdn.microsoft.com/Forums/en-US/03c7f115-3f5d-4eb8-8bca-611b73268ef1/are-namedpipeclientstream-methods-thread-safe?forum=netfxcompact

            return Send_packet_internal(type, payload_length, payload, server_socket, null);
        }
        public bool Send_packet(Packet_type type, uint payload_length, byte[] payload, NamedPipeClientStream client_socket)
        {
            return Send_packet_internal(type, payload_length, payload, null, client_socket);
        }
        /// <summary>
        /// Exactly one stream must be given; both or neither is logged as an invalid argument and
        /// nothing is written.
        /// </summary>
        private bool Send_packet_internal(Packet_type type, uint payload_length, byte[] payload, NamedPipeServerStream server_socket, NamedPipeClientStream client_socket)
        {
            byte[] data = null;
            string detailed_error_msg = "";

            if ((server_socket == null && client_socket == null) || (server_socket != null && client_socket != null))
            {
                detailed_error_msg = "Invalid arg.";
            }
            else
            {
                // A null payload sends a header-only packet, whatever length was passed.
                if (payload == null)
                {
                    payload_length = 0;
                }

                // Make packet
                // (byte)type(uint)payload_length(byte[payload_length])
                data = new byte[payload_length + DEF_PIPE_HEADER_LENGTH];

                // Network byte order (Big endian)
                data[0] = (byte)(type);
                // For example, a payload_length of 259 (0x00000103) gives bytes 00 00 01 03 after
                // the type byte.
                data[1] = (byte)(payload_length >> 24);
                data[2] = (byte)(payload_length >> 16);
                data[3] = (byte)(payload_length >> 8);
                data[4] = (byte)(payload_length);
                // Copies the payload to offset 5, so payload must hold at least payload_length
                // bytes.
                for (uint i = 0; i < payload_length; i++)
                {
                    data[i + DEF_PIPE_HEADER_LENGTH] = payload[i];
                }

                // TX data
                try
                {
                    // The hex dump is built only when debug logging is on. A payload of {1, 0, 0}
                    // logs as "01 00 00 ".
                    if ((log != null) && log.Is_debug_enabled())
                    {
                        string payload_str = "";
                        for (long i = DEF_PIPE_HEADER_LENGTH; i < (DEF_PIPE_HEADER_LENGTH + payload_length); i++)
                        {
                            payload_str += data[i].ToString("X2") + " ";
                        }
                        Pipe_log(Get_function_name(), "Sending : " + type.ToString() + ", length : " + payload_length.ToString() + "B, payload : " + payload_str, Log.Level.DEBUG);
                    }

                    // The header and payload go out together in a single Write call on whichever
                    // stream was given.
                    if (server_socket != null)
                    {
                        server_socket.Write(data, 0, data.Length);
                    }
                    else if (client_socket != null)
                    {
                        client_socket.Write(data, 0, data.Length);
                    }
                }
                catch (Exception e)
                {
                    detailed_error_msg = e.Message;
                    goto error;
                }

                return true;
            }

            error:
            Pipe_log(Get_function_name(), Pipe_make_error("Failed!!!!!", DEF_PIPE_SEND_ERROR, detailed_error_msg), Log.Level.ERROR);
            return false;
        }

        // Packet (RX)
        public bool Receive_packet(ref Packet_type type, ref uint payload_length, ref byte[] buffer, NamedPipeServerStream server_socket, int timeout_ms)
        {
            return Receive_packet_internal(ref type, ref payload_length, ref buffer, server_socket, null, timeout_ms);
        }
        public bool Receive_packet(ref Packet_type type, ref uint payload_length, ref byte[] buffer, NamedPipeClientStream client_socket, int timeout_ms)
        {
            return Receive_packet_internal(ref type, ref payload_length, ref buffer, null, client_socket, timeout_ms);
        }
        /// <summary>
        /// On true, buffer holds the whole packet with its header, the payload starts at offset 5,
        /// and type and payload_length are set. On false they stay NAK and 0.
        /// </summary>
        private bool Receive_packet_internal(ref Packet_type type, ref uint payload_length, ref byte[] buffer, NamedPipeServerStream server_socket, NamedPipeClientStream client_socket, int timeout_ms)
        {
            bool receive_completed = false;
            int read_bytes = 0;
            string detailed_error_msg = "";

            // Set time to retry
            DateTime stop_time_of_retry = DateTime.Now;

            // Set before any check, so a call that fails or times out reports NAK with length 0.
            payload_length = 0;
            type = Packet_type.NAK;
            if ((server_socket == null && client_socket == null) || (server_socket != null && client_socket != null))
            {
                detailed_error_msg = "Invalid arg.";
            }
            else
            {
                // The fixed 256-byte buffer limits a packet to 251 payload bytes. A longer packet
                // fills the buffer, and each later Read gets a count of 0, so the call ends in a
                // timeout rather than a "too long" error. A call that timed out left its bytes and
                // its pending read for this one.
                buffer = rx_buffer ?? new byte[256];
                // Resumes the count of a call that timed out. The fields are cleared at once, so
                // they are only refilled if this call times out again; an exception drops them.
                read_bytes = rx_read_bytes;
                rx_buffer = null;
                rx_read_bytes = 0;

                // RX data
                try
                {
                    // The body runs at least once, so a timeout_ms of 0 still takes up data that
                    // has arrived. A read is waited for until the deadline only; one still pending
                    // then is kept for the next call.
                    do
                    {
                        // RX data and store, up to the end of this packet only, so that the bytes of
                        // the next one stay in the pipe
                        int packet_end = (read_bytes < DEF_PIPE_HEADER_LENGTH) ? DEF_PIPE_HEADER_LENGTH : (int)Math.Min(rx_payload_length + DEF_PIPE_HEADER_LENGTH, (UInt32)buffer.Length);
                        // packet_end is 5 until the header is in, then header plus payload, capped
                        // at the buffer length. For a 3-byte payload the first read asks for 5
                        // bytes and the next for 8 - 5 = 3 at offset 5. A read may return fewer
                        // bytes, and the next pass asks for the rest.
                        if (server_socket != null)
                        {
                            // A read still pending from an earlier pass or call is taken up,
                            // rather than a second read being started on the same buffer.
                            rx_task = rx_task ?? Start_read(server_socket, buffer, read_bytes, packet_end - read_bytes);
                        }
                        else if (client_socket != null)
                        {
                            rx_task = rx_task ?? Start_read(client_socket, buffer, read_bytes, packet_end - read_bytes);
                        }
                        // WaitAny returns 0 when the read finishes within the remaining time and
                        // -1 otherwise. Math.Max keeps the remaining time from going negative,
                        // because WaitAny takes -1 as an infinite wait and rejects other negative
                        // values. A negative timeout_ms therefore acts like 0 here, unlike in
                        // Listen.
                        if (Task.WaitAny(new Task[] { rx_task }, Math.Max(0, (int)(stop_time_of_retry.AddMilliseconds(timeout_ms) - DateTime.Now).TotalMilliseconds)) == 0)
                        {
                            // GetResult rethrows the exception of a failed read into the catch
                            // below.
                            read_bytes += rx_task.GetAwaiter().GetResult();
                            rx_task = null;
                        }

                        // Receive complete?
                        if (read_bytes >= DEF_PIPE_HEADER_LENGTH)
                        {
                            // Network byte order (Big endian)
                            rx_payload_length = ((UInt32)(buffer[1]) << 24) | ((UInt32)(buffer[2]) << 16) | ((UInt32)(buffer[3]) << 8) | ((UInt32)(buffer[4]));

                            // Is packet complete?
                            if ((rx_payload_length + DEF_PIPE_HEADER_LENGTH) == read_bytes)
                            {
                                // Store received data
                                type = (Packet_type)buffer[0];
                                // The length comes from the header of this same buffer; the
                                // payload itself is left in place at offset 5.
                                payload_length = rx_payload_length;

                                // Show
                                if ((log != null) && (log.Is_debug_enabled()))
                                {
                                    string payload_str = "";
                                    for (long i = DEF_PIPE_HEADER_LENGTH; i < (DEF_PIPE_HEADER_LENGTH + payload_length); i++)
                                    {
                                        payload_str += buffer[i].ToString("X2") + " ";
                                    }
                                    Pipe_log(Get_function_name(), "Received : " + type.ToString() + ", length : " + payload_length.ToString() + "B, payload : " + payload_str, Log.Level.DEBUG);
                                }

                                // Completed!!
                                receive_completed = true;
                                break;
                            }
                            else if ((rx_payload_length + DEF_PIPE_HEADER_LENGTH) < read_bytes)
                            {
                                // Error - Too long
                                detailed_error_msg = "Packet is too long. Expected : " + rx_payload_length.ToString() + "B, Received : " + read_bytes.ToString() + "B";
                                goto error;
                            }
                            else
                            {
                                // Packet is not complete
                                // Retry
                            }
                        }

                        // Sleep
                        System.Threading.Thread.Sleep(5);
                    } while (stop_time_of_retry.AddMilliseconds(timeout_ms) > DateTime.Now);

                    // TimeoutException error
                    if (receive_completed == false)
                    {
                        // Keeps the partial packet and, through rx_task, any read still pending,
                        // so the next call continues the same packet. A timeout is returned as
                        // false without a log entry.
                        rx_buffer = buffer;
                        rx_read_bytes = read_bytes;
                        return false;
                    }
                }
                catch (Exception e)
                {
                    // The failed read is dropped. Its partial bytes are dropped too, because
                    // rx_buffer was already cleared on entry.
                    rx_task = null;
                    detailed_error_msg = e.Message;
                    goto error;
                }

                return true;
            }

            error:
            Pipe_log(Get_function_name(), Pipe_make_error("Failed!!!!!", DEF_PIPE_RECEIVE_ERROR, detailed_error_msg), Log.Level.ERROR);
            return false;
        }

        // A blocking read on a thread of its own, so that waiting for it can time out without
        // needing a free thread-pool thread
        private Task<int> Start_read(PipeStream socket, byte[] buffer, int offset, int count)
        {
            // The lambda captures buffer and offset, so the bytes land in the array the caller
            // keeps as rx_buffer, even after the call that started the read has timed out.
            return Task.Factory.StartNew(() => socket.Read(buffer, offset, count), TaskCreationOptions.LongRunning);
        }

        // Close
        public void Close(NamedPipeServerStream server_socket)
        {
            // Disconnect
            if (server_socket != null)
            {
                if (server_socket.IsConnected)
                {
                    server_socket.Disconnect();
                }
                server_socket.Close();
            }

            // What a timed-out call left pending on this end ends with it
            listen_task = null;
            // Clearing these fields only forgets the pending work; the next receive starts from an
            // empty buffer.
            rx_task = null;
            rx_buffer = null;
            rx_read_bytes = 0;
        }
        public void Close(NamedPipeClientStream client_socket)
        {
            if (client_socket != null)
            {
                client_socket.Close();
            }
            // listen_task is left alone here because only Listen sets it.
            rx_task = null;
            rx_buffer = null;
            rx_read_bytes = 0;
        }

        // Exchange version
        public bool Exchange_version(NamedPipeServerStream server_socket)
        {
            // The server speaks first: it sends these bytes as EXCHANGE_VERSION, then waits 50 ms
            // for the client's EXCHANGE_VERSION_ACK.
            byte[] server_version = { 1, 0, 0 };
            byte[] client_version = null;
            UInt32 client_version_length = 0;
            Packet_type type = Packet_type.NAK;
            string detailed_error_msg = "";

            if (server_socket == null)
            {
                detailed_error_msg = "Invalid arg.";
            }
            else
            {
                // Exchange version
                if (Send_packet(Packet_type.EXCHANGE_VERSION, (UInt32)server_version.Length, server_version, server_socket) &&
                    Receive_packet(ref type, ref client_version_length, ref client_version, server_socket, 50))
                {
                    // Reached only when both the send and the receive succeeded; a failure in
                    // either leaves detailed_error_msg empty and falls through to the log below.
                    // client_version is the raw receive buffer, so its version bytes start at
                    // offset 5, which is why it is compared from DEF_PIPE_HEADER_LENGTH while
                    // server_version starts at 0.
                    if (type != Packet_type.EXCHANGE_VERSION_ACK)
                    {
                        detailed_error_msg = "Received : " + type.ToString() + ", Expected : " + Packet_type.EXCHANGE_VERSION_ACK.ToString();
                    }
                    else if (client_version_length != server_version.Length)
                    {
                        detailed_error_msg = "Invalid packet length : " + client_version_length.ToString() + ", Expected : " + server_version.Length.ToString();
                    }
                    else
                    {
                        // Show version
                        Show_version(server_version, 0, client_version, DEF_PIPE_HEADER_LENGTH, (UInt32)server_version.Length);

                        // Exchange version completed!!
                        return true;
                    }
                }
            }

            // Error
            Pipe_log(Get_function_name(), Pipe_make_error("Failed!!!!!", DEF_PIPE_EXCHANGE_VERSION_ERROR, detailed_error_msg), Log.Level.ERROR);
            return false;
        }
        public bool Exchange_version(NamedPipeClientStream client_socket)
        {
            // The client waits 50 ms for EXCHANGE_VERSION, then answers with EXCHANGE_VERSION_ACK
            // carrying these bytes.
            byte[] client_version = { 1, 0, 0 };
            byte[] server_version = null;
            UInt32 server_version_length = 0;
            Packet_type type = Packet_type.NAK;
            string detailed_error_msg = "";

            if (client_socket == null)
            {
                detailed_error_msg = "Invalid arg.";
            }
            else
            {
                // Exchange version
                if (Receive_packet(ref type, ref server_version_length, ref server_version, client_socket, 50))
                {
                    // Any other packet type ends the exchange without sending an answer.
                    if (type != Packet_type.EXCHANGE_VERSION)
                    {
                        detailed_error_msg = "Received : " + type.ToString() + ", Expected : " + Packet_type.EXCHANGE_VERSION.ToString();
                    }
                    else if (Send_packet(Packet_type.EXCHANGE_VERSION_ACK, (UInt32)client_version.Length, client_version, client_socket))
                    {
                        // The length is checked only after the answer is sent, so a server whose
                        // version has a different length still gets an ACK while this side returns
                        // false. Bytes that differ only in content pass and are reported by
                        // Show_version.
                        if (server_version_length != client_version.Length)
                        {
                            detailed_error_msg = "Invalid packet length : " + server_version_length.ToString() + ", Expected : " + client_version.Length.ToString();
                        }
                        else
                        {
                            // Show version
                            Show_version(server_version, DEF_PIPE_HEADER_LENGTH, client_version, 0, (UInt32)client_version.Length);

                            // Exchange version completed!!
                            return true;
                        }
                    }
                }
            }

            // Error
            Pipe_log(Get_function_name(), Pipe_make_error("Failed!!!!!", DEF_PIPE_EXCHANGE_VERSION_ERROR, detailed_error_msg), Log.Level.ERROR);
            return false;
        }
        /// <summary>
        /// Builds a version string for each side, such as "v1.0.0" from {1, 0, 0}. If any byte
        /// differs it logs a WARN, otherwise an INFO; either way the exchange still succeeds.
        /// </summary>
        private void Show_version(byte[] server_version, UInt32 server_version_offset, byte[] client_version, UInt32 client_version_offset, UInt32 version_length)
        {
            bool ver_match = true;
            string[] ver = { "v", "v" };

            for (UInt32 i = 0; i < version_length; i++)
            {
                // The last byte is appended without a trailing dot.
                if ((i + 1) == version_length)
                {
                    ver[0] += server_version[server_version_offset + i];
                    ver[1] += client_version[client_version_offset + i];
                }
                else
                {
                    ver[0] += server_version[server_version_offset + i] + ".";
                    ver[1] += client_version[client_version_offset + i] + ".";
                }
                if (client_version[client_version_offset + i] != server_version[server_version_offset + i])
                {
                    ver_match = false;
                }
            }

            if (ver_match == false)
            {
                Pipe_log(Get_function_name(), "Version does NOT match. Server : " + ver[0] + ", Client : " + ver[1], Log.Level.WARN);
            }
            else
            {
                Pipe_log(Get_function_name(), "Server : " + ver[0] + ", Client : " + ver[1], Log.Level.INFO);
            }
        }

        // Exception
        private string Pipe_make_error(string error_msg, UInt32 error_code, string detailed_error_msg)
        {
            // With no log the error text is empty; Pipe_log then drops it as well.
            if (log == null)
            {
                return "";
            }

            return log.Make_error(error_msg, error_code, detailed_error_msg);
        }

        // Log
        private void Pipe_log(string function_name, string data, Log.Level level)
        {
            if (log == null)
            {
                return;
            }

            log.Add(function_name + " : " + data, level);
        }

        /// <summary>
        /// CallerMemberName fills in the caller's name, so a call from Listen gives
        /// "Pipe.Listen()". GetType() names the runtime type of the instance.
        /// </summary>
        private string Get_function_name([CallerMemberName] string name = "")
        {
            return this.GetType().Name + "." + name + "()";
        }
    }
}
