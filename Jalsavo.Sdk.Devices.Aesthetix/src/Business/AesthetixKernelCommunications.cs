/*
 * Launches a local kernel process and talks to it over two loopback TCP connections, one for
 * framed commands and one for images. KernelStartUp starts the executable and blocks until its
 * output reports communications ready; StartCommunications then connects both sockets and starts
 * one receive thread for each. The command thread decodes each framed message through the wrapper
 * and dispatches it to Kiss_Communications_Command_Tree, while the image thread parses a header
 * one byte at a time and hands each payload to Image_Communications_Command_Tree. A measurement's
 * START creates LastAesthetixResult, image payloads fill it, and FINISHED waits for its listed
 * images before setting MeasurementReceived.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using SOLLERA_Comms_Wrapper;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.Sdk.Devices.Aesthetix.Business.Errors;
using Jalsavo.Sdk.Devices.Aesthetix.Models;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Errors;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
namespace Jalsavo.Sdk.Devices.Aesthetix.Business;

public partial class AesthetixKernelCommunications
{
    /// <summary>
    /// Guards creation of the single shared instance in Instance; the sockets, threads and result
    /// below all belong to that one object.
    /// </summary>
    private static readonly object _lock = new object();
    /// <summary>
    /// Created on the first read of Instance and never replaced, so every caller and the Lifecycle
    /// shutdown handler work on the same connections.
    /// </summary>
    private static AesthetixKernelCommunications? _instance = null;
    /// <summary>
    /// Only the first lifecycle assigned through Lifecycle is kept, and its Shutdown event drives
    /// LifecycleShutdown.
    /// </summary>
    private static ILifecycle? _lifecycle;
    /// <summary>
    /// Set by KernelStartUp after its first clean-up pass. From then on StopExistingInstance gives
    /// running kernel processes up to 20 seconds to exit before killing them, whereas before any
    /// start it kills them at once.
    /// </summary>
    private static bool _kernelHasBeenStartedOnce = false;
    /// <summary>
    /// Each lock pairs with one live frame field below: the image thread rewrites the frame inside
    /// it and the PNG getters read it inside it, so a frame is never encoded while half written.
    /// </summary>
    private static readonly object _aspecLock = new object();
    private static readonly object _specLock = new object();
    /// <summary>
    /// Live frames, replaced by each &lt;Aspec_Image&gt; or &lt;Spec_Image&gt; payload and null
    /// until the first one arrives, in which case the PNG getters return an empty array.
    /// </summary>
    private WriteableBitmap? _aspecImageLastFrame;
    private WriteableBitmap? _specImageLastFrame;
    /// <summary>
    /// Volatile because the command thread sets it on CALIBRATION_RESPONSE while other threads read
    /// it through CalibrationFinished.
    /// </summary>
    private volatile bool _calibrationFinished = false;
    /// <summary>
    /// Command socket. It is null before the first start and after a failed one, and Send_Data
    /// silently does nothing while it is null or unbound.
    /// </summary>
    private Socket? _kernelMainSocket;
    /// <summary>
    /// Both sockets connect to this loopback address, so the kernel has to run on the same machine
    /// as this process.
    /// </summary>
    public const string KernelAddress = "127.0.0.1";
    private Socket? _kernelImageSocket;
    /// <summary>
    /// The image port is fixed, while the command port is the public KernelMainPort field and can
    /// be changed before StartCommunications reads it.
    /// </summary>
    private const int _kernelImagePort = 45680;
    /// <summary>
    /// Written by the kernel's standard output handler as start-up stages are printed;
    /// KernelStartUp logs each change while it waits.
    /// </summary>
    public string? KernelStage;
    /// <summary>
    /// Handshake between Stop_Communications and the receive threads: a thread sets Running on
    /// entry and loops while it stays Running, the stopper sets Stopping, and the thread sets
    /// Stopped as it leaves, which is what the stopper waits for.
    /// </summary>
    public enum CommsStatus
    {
        Running,
        Stopping,
        Stopped,
    }
    public CommsStatus MainCommsThreadActive = CommsStatus.Stopped;
    public CommsStatus ImageCommsThreadActive = CommsStatus.Stopped;
    public int KernelMainPort = 45681;
    /// <summary>
    /// False from the moment KernelStartUp launches the process. It becomes true again once the
    /// process exits or writes to standard error, and the error handler ignores output while it is
    /// true.
    /// </summary>
    public bool KernelClosed = true;
    /// <summary>
    /// Only the first assignment counts. It subscribes the shared instance's LifecycleShutdown to
    /// the Shutdown event, creating the instance if none exists yet.
    /// </summary>
    public static ILifecycle? Lifecycle
    {
        set
        {
            if (_lifecycle != null) { return; } // Already set
            _lifecycle = value;
            _lifecycle.Shutdown += Instance.LifecycleShutdown!;
        }
    }

    /// <summary>
    /// Asks the kernel to stop, closes both sockets and waits for the receive threads. It then
    /// allows the kernel process 20 seconds to exit, kills it if it is still running, and pauses
    /// one more second before completing.
    /// </summary>
    private async Task LifecycleShutdown(object? sender, EventArgs e)
    {
        Console.WriteLine("Lifecycle Shutdown");
        await Stop_Communications(true);        
        // When KernelProcess is already null, for example after its Exited handler has run, this
        // condition stays false, the full 20 seconds pass, and the null check then skips Kill.
        if (!SpinWait.SpinUntil(() => KernelProcess?.HasExited ?? false, 20 * 1000))
        {
            KernelProcess?.Kill();
        }
        await Task.Delay(1000);
    }

    /// <summary>
    /// Lazily creates the single instance under _lock, so two threads reading it at the same time
    /// still get the same object.
    /// </summary>
    public static AesthetixKernelCommunications Instance
    {
        get { lock (_lock) { return _instance ?? (_instance = new AesthetixKernelCommunications()); } }
    }

    #region Commands

    /// <summary>
    /// Members are numbered implicitly from 0 in declaration order. They are sent as ints through
    /// Generate_Command and compared against received packets, so inserting or reordering a member
    /// changes the wire value of every member after it; for example ACK is 2 and
    /// MEASUREMENT_RESPONSE is 27.
    /// </summary>
    public enum COMMAND
    {
        PROTOCOL_VERSION_REQUEST,
        PROTOCOL_VERSION_RESPONSE,
        ACK,
        NAK,
        DEVICETYPEREQUEST,
        DEVICETYPERESPONSE,
        GREETING_REQUEST,
        GREETING_RESPONSE,
        DISPLAY_REQUEST,
        DISPLAY_RESPONSE,
        PHASE_SHIFT_REQUEST,
        PHASE_SHIFT_RESPONSE,
        AUTOFOCUS_REQUEST,
        AUTOFOCUS_RESPONSE,
        AUTOEXPOSURE_REQUEST,
        AUTOEXPOSURE_RESPONSE,
        CALIBRATION_REQUEST,
        CALIBRATION_RESPONSE,
        SYSTEM_REQUEST,
        SYSTEM_RESPONSE,
        DATABASE_REQUEST,
        DATABASE_RESPONSE,
        RBT_CONTROL_REQUEST,
        RBT_CONTROL_RESPONSE,
        SETTINGS_REQUEST,
        SETTINGS_RESPONSE,
        MEASUREMENT_REQUEST,
        MEASUREMENT_RESPONSE,
        ERROR_RESPONSE,
        BATTERY_STATUS_REQUEST,
        BATTERY_STATUS_RESPONSE,
        HARDWARE_REQUEST,
        HARDWARE_RESPONSE,
        ALGO_CC,
        ALGO_EC,
        ALGO_RM,
        ALGO_INT,
        EXPORTDB,
        REPROCESS_REQUEST,
        REPROCESS_RESPONSE,
        TOUCH_KEY_INPUT,
        TCPIP_CONNECTION_CHECK,
        TCPIP_CONNECTION_ACK,
        TCPIP_CONNECTION_CHECK_STATE,
        DELETE_RESULT,
        DELETE_BATCH,
        /// <summary>
        /// An explicit value like this does not shift the members declared above it.
        /// </summary>
        ENDCOMMAND = 65535,
    }

    /// <summary>
    /// The implicit count restarts after each explicit value: MULTIPLE is 150 so
    /// RESULTS_MEASUREMENT is 151, SPARKLE is 1000 so CELL is 1001, and members after ENDSUBTYPE
    /// continue past 65535. As with COMMAND, inserting a member moves every value that follows it,
    /// up to the next explicit one.
    /// </summary>
    public enum SUBTYPE
    {
        NO_SUBTYPE,
        BUSY,
        WHITE,
        BLACK,
        CROSS,
        PATTERN,
        LINEX,
        LINEY,
        ANGLE,
        FRINGEXP,
        FRINGEYP,
        PERIOD,
        RESET,
        START,
        STOP,
        SCREEN,
        SURFACE,
        ROI_ERROR,
        CALIBRATION,
        GAMMA,
        FIRMWARE_VERSION,
        STATUS,
        FULL_STATUS,
        PARAMETERS,
        RESET_DATA,
        FORCE_STOP,
        SKIP_WAIT,
        CLOSE_BATCH,
        SAVE_IMAGES_ON,
        SAVE_IMAGES_OFF,
        SAVE_MAPS_ON,
        SAVE_MAPS_OFF,
        SAVE_RESULT_IMAGES_ON,
        SAVE_RESULT_IMAGES_OFF,
        SAVE_ALL_DATA_ON,
        SAVE_ALL_DATA_OFF,
        EXPORT,
        DEBUG_DATA_ON,
        DEBUG_DATA_OFF,
        AUTO_BATCH,
        AUTO_MEAS,
        COMMAND_SUCCESS,
        FAILURE,
        CLEAR_COAT,
        E_COAT,
        R_MAT,
        GRAB_IMAGES,
        END_GRABBING,
        END_MEASUREMENT,
        END_SAMPLING,
        /// <summary>
        /// Starts a block at 100, and the members up to the next explicit value count up from here.
        /// </summary>
        CC_TAMS_STD = 100,
        CC_RENAULT,
        CC_WS_BANDS,
        CC_O_ROUGH,
        CC_CURVATURE_K,
        CC_TEXTURE_T,
        EC_RM_TAMS_STD,
        EC_RM_VW_STD,
        EC_RM_GM_STD,
        EC_RM_O_ROUGH,
        EC_RM_WS_BANDS,
        EC_RM_CURVATURE_K,
        EC_RM_TEXTURE_T,
        EC_RM_ORI_STD,
        EC_RM_DAIMLER,
        IN_TAMS_STD,
        IN_VW_STD,
        MULTIPLE = 150,
        RESULTS_MEASUREMENT,
        FILEPATH,
        SET_CURRENT_DB,
        IMAGING,
        SAVING,
        ROBOTAMS,
        OPTIMAP,
        OPTIMAP_READER,
        TAMS,
        UNRECOGNISED_SUBTYPE,
        UNRECOGNISED_COMMAND,
        UNRECOGNISED_ADDRESS,
        CORRUPT_CRC_ERROR,
        FINISHED,
        TIME,
        COUNTING_STATE,
        GO_TO_MAIN,
        GUI_MESSAGE_ON,
        GUI_MESSAGE_OFF,
        GUI_MESSAGE,
        REBOOT_DEVICE,
        MEAS_DELAY,
        NOVASURF,
        SPEC,
        ASPEC,
        GLOSS,
        SHARPNESS,
        LOGHAZE,
        CONTRAST_HAZE,
        SETPOINTID,
        SETBODYID,
        SETBODYTYPE,
        SETCOLOURID,
        MAKEPDFREPORT,
        REQNEWUCID,
        UNRECOGNISED_DATA,
        ENABLE,
        DISABLE,
        SURF_TYPE_CHANGE,
        ALGO_TYPE_CHANGE,
        CC_ALGO_TYPE_CHANGE,
        EC_ALGO_TYPE_CHANGE,
        RM_ALGO_TYPE_CHANGE,
        SERIAL_NUMBER,
        UPDATE,
        SPARKLE = 1000,
        CELL,
        ROUGHNESS,
        WAVINESS,
        CURVE,
        ENDSUBTYPE = 65535,
        /// <summary>
        /// Follows ENDSUBTYPE, so it takes 65536 and SWITCH_OFF takes 65537.
        /// </summary>
        SWITCH_ON,
        SWITCH_OFF,
    }

    #endregion

    /// <summary>
    /// Turns the requested metrics into one flag object, encodes it as BSON and sends it as a
    /// SETTINGS_REQUEST with subtype PARAMETERS. Ids with no case below set no flag, repeated ids
    /// set the same flag again, and an empty collection sends the object with every flag at its
    /// default. Nothing is sent while the command socket is not connected.
    /// </summary>
    public void ConfigureDeviceForModule(ObservableCollection<MetricIds> metricIDs)
    {
        AesthetixMetricIdsJson aesthetixMetricsSupport = new();
        foreach (var metricID in metricIDs)
        {
            // Several metric ids map to flags with a different name, such as ContrastHaze to
            // Contrast and Surface to SurfaceImage, so the names sent come from the flag object,
            // not from MetricIds.
            switch (metricID)
            {
                case MetricIds.Gloss:
                    aesthetixMetricsSupport.Gloss = true; break;
                case MetricIds.Grit:
                    aesthetixMetricsSupport.Grit = true; break;
                case MetricIds.VisualGloss:
                    aesthetixMetricsSupport.VisualGloss = true; break;
                case MetricIds.Sharpness:
                    aesthetixMetricsSupport.Sharpness = true; break;
                case MetricIds.Haze:
                    aesthetixMetricsSupport.Haze = true; break;
                case MetricIds.ContrastHaze:
                    aesthetixMetricsSupport.Contrast = true; break;
                case MetricIds.VisualContrast:
                    aesthetixMetricsSupport.VisualContrast = true; break;
                case MetricIds.VisualHaze:
                    aesthetixMetricsSupport.VisualHaze = true; break;
                case MetricIds.Surface:
                    aesthetixMetricsSupport.SurfaceImage = true; break;
                case MetricIds.Sparkle:
                    aesthetixMetricsSupport.Sparkle = true; break;
                case MetricIds.Cell:
                    aesthetixMetricsSupport.Cell = true; break;
                case MetricIds.Roughness:
                    aesthetixMetricsSupport.Roughness = true; break;
                case MetricIds.CrossCut:
                    aesthetixMetricsSupport.CrossCut = true; break;
                case MetricIds.Waviness:
                    aesthetixMetricsSupport.Waviness = true; break;
                case MetricIds.PciWaviness:
                    aesthetixMetricsSupport.PciWaviness = true; break;
                case MetricIds.Tension:
                    aesthetixMetricsSupport.Tension = true; break;
                case MetricIds.Spot:
                    aesthetixMetricsSupport.Spot = true; break;
                case MetricIds.ScratchLinear:
                    aesthetixMetricsSupport.ScratchLinear = true; break;
                case MetricIds.ScratchRadial:
                    aesthetixMetricsSupport.ScratchRadial = true; break;
            }
        }
        // The writer is disposed before ToArray so its buffered bytes reach the stream;
        // MemoryStream.ToArray still returns the contents even after the writer has closed the
        // stream.
        var memStream = new System.IO.MemoryStream();
        using (var bsonWriter = new BsonDataWriter(memStream))
        {
            var serializer = new JsonSerializer();
            serializer.Serialize(bsonWriter, aesthetixMetricsSupport);
        }
        // Goes through the byte-array overload, so the BSON is sent unchanged rather than
        // re-encoded as text.
        Send_Data(COMMAND.SETTINGS_REQUEST, SUBTYPE.PARAMETERS, memStream.ToArray());
    }




    /// <summary>
    /// Filled by name when a FULL_STATUS settings response is populated straight into this object.
    /// </summary>
    [JsonProperty("hardware_connected")]
    public bool IsHardwareConnected { get; set; }

    /// <summary>
    /// Copied into each finished measurement's InstrumentSn.
    /// </summary>
    [JsonProperty("serial_number")]
    public string? SerialNumber { get; set; }

    [JsonProperty("gloss_cal_target")]
    public double GlossCalTarget { get; set; }

    [JsonProperty("height_cal_target")]
    public double HeightCalTarget { get; set; }

    [JsonProperty("radiance_factor")]
    public double RadianceFactor { get; set; }

    [JsonProperty("visual_contrast_cal_target")]
    public double VisualContrastCalTarget { get; set; }

    [JsonProperty("visual_gloss_cal_target")]
    public double VisualGlossCalTarget { get; set; }

    /// <summary>
    /// Created on a START measurement response, filled with image payloads by the image thread and
    /// with values on FINISHED, and read by other threads once MeasurementReceived is set.
    /// </summary>
    public CompositeResult? LastAesthetixResult { get; private set; }

    /// <summary>
    /// The image thread sets these to true whenever a new live frame has been written, and nothing
    /// here sets them back to false.
    /// </summary>
    public bool IsAspecImageUpdated { get; set; } = false;

    public bool IsSpecImageUpdated { get; set; } = false;

    public bool IsLiveViewActive { get; set; } = false;

    public bool CalibrationFinished { get { return _calibrationFinished; } set { _calibrationFinished = value; } }

    /// <summary>
    /// Set to true after a FINISHED response has been handled, including when the image wait timed
    /// out; nothing here sets it back to false.
    /// </summary>
    public bool MeasurementReceived { get; set; } = false;

    #region Communications start and stop

    /// <summary>
    /// Hold each socket's connect exception from the latest StartCommunications call, or null when
    /// that socket connected; each start clears them first.
    /// </summary>
    public Exception? KernelMainSocketErrorStatus { get; private set; } = null;
    public Exception? KernelImageSocketErrorStatus { get; private set; } = null;

    /// <summary>
    /// Runs synchronously and returns an already completed task. It connects both sockets with a
    /// one-second wait each and starts a receive thread for every socket that connected. It returns
    /// false on any connect failure or unexpected exception, logging it rather than throwing.
    /// </summary>
    public Task<bool> StartCommunications()
    {
        try
        {
            RLog.Info($"Starting Aesthetix kernel communication. IP: {KernelAddress}, main port: {KernelMainPort}, image port: {_kernelImagePort}...");
            Console.WriteLine($"Aesthetix kernel communication starting. IP: {KernelAddress}, main port: {KernelMainPort}, image port: {_kernelImagePort}...");

            // IPAddress.Parse is given the fixed loopback string, so only an out-of-range port
            // makes these endpoints throw, which lands in the outer catch.
            var kernelMainEndPoint = new IPEndPoint(IPAddress.Parse(KernelAddress), KernelMainPort);
            var kernelImageEndPoint = new IPEndPoint(IPAddress.Parse(KernelAddress), _kernelImagePort);

            // The sockets of an earlier start are closed, which also ends their receive threads,
            // and its error status is cleared, so only this start's result counts.
            _kernelMainSocket?.Close();
            _kernelImageSocket?.Close();
            KernelMainSocketErrorStatus = null;
            KernelImageSocketErrorStatus = null;

            _kernelMainSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            _kernelImageSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            // Both attempts start before either is waited on, so the two connects run at the same
            // time.
            var connectMain = _kernelMainSocket.BeginConnect(kernelMainEndPoint, null, null);   // Open port for commands
            var connectImage = _kernelImageSocket.BeginConnect(kernelImageEndPoint, null, null);   // Open port for sending images


            // Wait up to 1 second for each connection attempt
            connectMain.AsyncWaitHandle.WaitOne(1000, true);
            connectImage.AsyncWaitHandle.WaitOne(1000, true);

            // EndConnect raises any connect failure. The failure is stored rather than thrown so
            // the image socket is still tried and both errors can be logged.
            try { _kernelMainSocket.EndConnect(connectMain); } catch (Exception e) { KernelMainSocketErrorStatus = e; }


            if (_kernelMainSocket.Connected)
            {
                // The returned task is discarded, so StartCommunications never waits for the
                // receive loop, which runs until its socket fails or Stop_Communications changes
                // its status.
                _ = AsyncHelper.RunInThread(() => Wait_For_Main_Data(_kernelMainSocket));
            }

            try { _kernelImageSocket.EndConnect(connectImage); } catch (Exception e) { KernelImageSocketErrorStatus = e; }
            if (_kernelImageSocket.Connected)
            {
                _ = AsyncHelper.RunInThread(() => Wait_For_Image_Data(_kernelImageSocket));
            }
            // Start fails if either socket failed. Both sockets are then closed, which ends a
            // receive thread already running for the other socket, and dropped, so sending
            // stays silent until the next start.
            if (KernelMainSocketErrorStatus != null || KernelImageSocketErrorStatus != null)
            {
                if(KernelMainSocketErrorStatus != null) RLog.Error(KernelMainSocketErrorStatus, "Aesthetix KernelMainSocket communication start failed.");
                if (KernelImageSocketErrorStatus != null) RLog.Error(KernelImageSocketErrorStatus, "Aesthetix KernelImageSocket communication start failed.");
                _kernelMainSocket.Close();
                _kernelImageSocket.Close();
                _kernelMainSocket = _kernelImageSocket = null;

                return Task.FromResult(false);
            }
            RLog.Info("Aesthetix kernel communication started successfully");
            return Task.FromResult(true);
        }
        catch (Exception e)
        {
            // Covers exceptions outside the guarded connect calls, such as those from creating the
            // sockets.
            RLog.Error(e, "Aesthetix kernel communication massively failed.");
            return Task.FromResult(false);
        }
    }

    /// <summary>
    /// Runs on a worker thread and completes only after both receive threads report Stopped, or
    /// after up to 60 seconds of waiting for each. With shutdown true, a SYSTEM STOP command goes
    /// out first, while the command socket is still connected. A socket that is not connected is
    /// left alone, and its thread status is not changed.
    /// </summary>
    public async Task Stop_Communications(bool shutdown)
    {
        await AsyncHelper.RunInThread(() =>
        {
            RLog.Info($"Stopping Aesthetix kernel communication. Shutdown: {shutdown}, IP: {KernelAddress}, main port: {KernelMainPort}, image port: {_kernelImagePort}...");

            // The Kernel is multithreaded, so this doesnt actually shut down the kernel.
            if (shutdown)
                Send_Data(COMMAND.SYSTEM_REQUEST, SUBTYPE.STOP, "");

            // The status is set to Stopping before the shutdown, so the receive loop leaves at its
            // next status check instead of starting another receive.
            if (_kernelMainSocket is { Connected: true })
            {
                MainCommsThreadActive = CommsStatus.Stopping;
                _kernelMainSocket.Shutdown(SocketShutdown.Both);
                _kernelMainSocket.Disconnect(false);
            }
            if (_kernelImageSocket is { Connected: true })
            {
                ImageCommsThreadActive = CommsStatus.Stopping;
                _kernelImageSocket.Shutdown(SocketShutdown.Both);
                _kernelImageSocket.Disconnect(false);
            }

            // If a receive thread never started, its status is still Stopped and the wait returns
            // at once; a thread that does not stop holds the caller for up to 60 seconds each.
            SpinWait.SpinUntil(() => MainCommsThreadActive == CommsStatus.Stopped, 1000 * 60);
            SpinWait.SpinUntil(() => ImageCommsThreadActive == CommsStatus.Stopped, 1000 * 60);

            RLog.Info("Aesthetix kernel communication stopped.");
        });
    }

    #endregion


    #region Helpers
    /// <summary>
    /// Carries only the receive buffer for one BeginReceive call, and its length decides how many
    /// bytes that call may take.
    /// </summary>
    internal class StateObject
    {
        internal readonly byte[] SBuffer;

        internal StateObject(int bufferLength)
        {
            SBuffer = new byte[bufferLength];
        }
    }

    /// <summary>
    /// Converts ip in string format (ie 192.168.0.123) to in the format that the ROI_Packet uses
    /// </summary>
    /// <param name="ipAddress"></param>
    /// <returns></returns>
    private static int IpStringToIntConverter(string ipAddress)
    {
        string[] ipAddressParts = ipAddress.Split('.');
        byte[] bytes = new byte[ipAddressParts.Length];
        int iter = 0;
        foreach (string s in ipAddressParts)
        {
            bytes[iter] = byte.Parse(s);
            iter++;
        }

        return BitConverter.ToInt32(bytes, 0);
    }
    #endregion


    #region Main Receiver
    /// <summary>
    /// Parse_TCP_IP_Commands fills this through a pointer, so its field order, types and sequential
    /// layout must match what the wrapper writes. Its size is also used to strip the header from
    /// each decoded message: with 2-byte chars and 4-byte alignment it is 36 bytes, and the last 4
    /// are crc.
    /// </summary>
    public struct ROI_Packet    // Reflecting Protobuf classes
    {

        public uint length;
        public uint sourceaddress;
        public uint targetaddress;
        public char sequenceID; //CHAR
        public COMMAND command;
        public SUBTYPE subtype;
        public char reserved1; //CHAR
        public char reserved2; //CHAR
        public char reserved3; //CHAR
        public char reserved4; //CHAR
        public uint crc;


    }

    /// <summary>
    /// Runs on its own thread for one connected command socket. Each pass reads whatever is
    /// buffered and feeds it byte by byte to the decoder. When a complete message is decoded, it
    /// parses the header into a ROI_Packet, strips the header and trailing crc, and hands packet
    /// and payload to Kiss_Communications_Command_Tree on this same thread. Any exception,
    /// including one from a socket closed by Stop_Communications or StartCommunications, ends the
    /// loop, and the status is then set to Stopped.
    /// </summary>
    private Task Wait_For_Main_Data(Socket socket)
    {
        try
        {
            // An unbound socket is rejected up front because its local address is needed for every
            // decoded message.
            if (socket.LocalEndPoint == null)
                throw new Exception("Socket cannot be null");

            RLog.Info("Aesthetix Main Communications Thread Starting");

            MainCommsThreadActive = CommsStatus.Running;

            // Holds decoded bytes across decoder overflows and across passes until a complete
            // message is parsed, and is cleared after each dispatch.
            List<byte> retainedReceiveData = [];

            while (MainCommsThreadActive == CommsStatus.Running)
            {
                // A readable socket with nothing to peek means the peer closed the connection.
                // Stop_Communications is then started without being awaited, and this loop keeps
                // going until that call changes its status or the socket fails.
                if (socket.Poll(0, SelectMode.SelectRead))    // Check if the remote endpoint has issued a shutdown
                {
                    byte[] b = new byte[1];
                    if (socket.Receive(b, SocketFlags.Peek) == 0)
                        Stop_Communications(false);
                }
                // Sized to the bytes already buffered, so one receive takes exactly what has
                // arrived; when nothing is buffered the buffer is empty and a zero-byte result
                // skips the pass.
                StateObject state = new(socket.Available);

                var iar = socket.BeginReceive(state.SBuffer, 0, state.SBuffer.Length, SocketFlags.None, null, state);
                // If the I/O operation completed successfully within an infinite period, Wait will return true.
                if (!iar.AsyncWaitHandle.WaitOne())
                    continue;
                if (socket.EndReceive(iar) == 0)
                    continue;
                
                // Recomputed for every received chunk from the local endpoint and passed to the
                // parser as this side's address.
                int ipInt = IpStringToIntConverter(((IPEndPoint?)socket.LocalEndPoint)!.Address.ToString());

                // The pointer into this buffer never moves: each received byte is written to slot
                // 0 before Decode_Message is called, and the bytes taken after a complete decode
                // are read from this same buffer.
                var kissBufferSize = Comunications_Wrapper.Get_Kiss_Buffer_Size();
                byte[] deKissReceiveData = new byte[kissBufferSize - 1];
                unsafe
                {
                    fixed (byte* kissdataPtr = deKissReceiveData)
                    {
                        foreach (var c in state.SBuffer)
                        {
                            *kissdataPtr = c;
                            var kissSize = Comunications_Wrapper.Decode_Message(kissdataPtr, 1);

                            // On -1 the whole buffer is appended to retainedReceiveData and the
                            // same byte is fed to the decoder again.
                            if (kissSize == -1)
                            {
                                retainedReceiveData.AddRange(deKissReceiveData);
                                *kissdataPtr = c;
                                kissSize = Comunications_Wrapper.Decode_Message(kissdataPtr, 1);
                            }
                            if (kissSize == 0)   // Message has not all been parsed
                                continue;

                            // Earlier overflow chunks already sit in retainedReceiveData, so only
                            // the remainder of the decoded length is taken from the buffer. For
                            // example, with kissSize 500 and 300 bytes retained, 200 more bytes
                            // are added.
                            retainedReceiveData.AddRange(deKissReceiveData.Take(kissSize - retainedReceiveData.Count));

                            ROI_Packet packet = new();

                            // The parser reads from a copy of the retained bytes, so the list can
                            // be trimmed afterwards without affecting the packet.
                            fixed (byte* dataPtr = retainedReceiveData.ToArray())
                            {
                                Comunications_Wrapper.Parse_TCP_IP_Commands(dataPtr, ipInt, &packet, kissSize);
                            }
                            // Strips sizeof(ROI_Packet) - 4 bytes of header from the front and 4
                            // trailing bytes, leaving only the payload. With the 36-byte struct, a
                            // 40-byte message keeps 4 payload bytes, and a message shorter than 36
                            // bytes makes RemoveRange throw, ending the thread.
                            retainedReceiveData.RemoveRange(0, sizeof(ROI_Packet) - 4);
                            retainedReceiveData.RemoveRange(retainedReceiveData.Count - 4, 4);

                            var inputPacket = packet;
                            var inputBytes = retainedReceiveData.ToArray();
                            // Each message is handled on this thread before the next is decoded,
                            // so a measurement's START is always handled before its FINISHED.
                            Kiss_Communications_Command_Tree(inputPacket, inputBytes);
                            // Cleared so the next message starts from an empty list, which the
                            // subtraction in the Take above relies on.
                            retainedReceiveData.Clear();
                        }
                    }
                }

            }
        }
        catch (Exception e)
        {
            RLog.Error(e, "Aesthetix kernel communication error.");
        }
        MainCommsThreadActive = CommsStatus.Stopped;
        RLog.Info("Aesthetix main communication thread stopped.");
        return Task.CompletedTask;
    }
        #endregion

    #region Image Receiver

    /// <summary>
    /// Runs on its own thread for the image socket, reading one byte per pass and driving a state
    /// machine over a text header and then a binary payload. For example, take the bytes
    /// !&lt;Spec_Image&gt;[1024], then 1024 payload bytes, then \r. The '!' resets the state,
    /// '&lt;' through '&gt;' build the identifier &lt;Spec_Image&gt; with both brackets, '[' and
    /// the digits build [1024, ']' triggers a read of exactly 1024 bytes, and '\r' passes
    /// identifier and payload on to Image_Communications_Command_Tree.
    /// </summary>
    private Task Wait_For_Image_Data(Socket socket)
    {
        // Header state, reset together by '!' and by a failed length parse; measurementStarted,
        // spotMeasure and completeData together allow only one payload read between a '!' and the
        // next '\r'.
        bool measurementStarted = false;
        bool spotMeasure = false;
        bool completeData = false;
        bool dataLocation = false;
        bool lengthLocation = false;
        string imageDataLocation = "";
        string imageIdentifier = "";
        bool identifierBegin = false;
        bool identifierEnd = false;

        try
        {
            ImageCommsThreadActive = CommsStatus.Running;

            // A one-byte buffer makes each receive take a single header byte.
            StateObject headerState = new(1);
            // Zero-length until the first payload arrives; afterwards it holds the last payload
            // read, which is what '\r' hands on.
            StateObject imageState = new(0);
            while (ImageCommsThreadActive == CommsStatus.Running)
            {
                if (socket.Poll(0, SelectMode.SelectRead))    // Check if the remote endpoint has issued a shutdown
                {
                    byte[] b = new byte[1];
                    if (socket.Receive(b, SocketFlags.Peek) == 0)
                        Stop_Communications(false);
                }

                var iar = socket.BeginReceive(headerState.SBuffer, 0, headerState.SBuffer.Length, SocketFlags.None, null, headerState);
                var success = iar.AsyncWaitHandle.WaitOne();
                if (!success)
                    continue;
                socket.EndReceive(iar);


                // Bytes that match no case are still collected below, as identifier or length
                // characters depending on which markers have been seen.
                switch ((char)headerState.SBuffer[0])
                {
                    case '!':
                        measurementStarted = true;
                        spotMeasure = false;
                        completeData = false;
                        dataLocation = false;
                        lengthLocation = false;
                        identifierBegin = false;
                        identifierEnd = false;
                        imageDataLocation = "";
                        imageIdentifier = "";
                        break;
                    // The identifier is passed with its angle brackets, the form the image command
                    // tree switches on. Clearing measurementStarted also blocks any further
                    // payload read until the next '!'.
                    case '\r':  // End of Image
                        spotMeasure = true;
                        measurementStarted = false;
                        Image_Communications_Command_Tree(imageIdentifier, imageState.SBuffer);
                        break;
                    case '<':   // Identifier Begin
                        identifierBegin = true;
                        break;
                    case '>':   // Identifier End
                        // The closing bracket is appended here because the identifier step below
                        // stops as soon as identifierEnd is set.
                        imageIdentifier += Encoding.UTF8.GetString(headerState.SBuffer, 0, 1);
                        identifierEnd = true;
                        break;
                    case '[':   // Data Length Begin
                        lengthLocation = true;
                        break;
                    case ']':   // Data Length End
                        dataLocation = true;
                        break;
                }

                if (identifierBegin && !identifierEnd)
                {
                    imageIdentifier += Encoding.UTF8.GetString(headerState.SBuffer, 0, 1);
                }

                // Collects the '[' and the digits that follow the identifier; the ']' itself is
                // not added because dataLocation is set first.
                if (identifierBegin == true && identifierEnd == true && lengthLocation == true && dataLocation != true)
                {
                    imageDataLocation += Encoding.UTF8.GetString(headerState.SBuffer, 0, 1);
                }

                if (measurementStarted && identifierBegin && identifierEnd && lengthLocation && dataLocation && completeData == false && spotMeasure == false)
                {
                    try
                    {
                        // DataLengthRegex strips every character except digits, spaces and
                        // hyphens, so [1024 becomes 1024. Text that still fails int.Parse lands in
                        // the catch below, and the header starts over.
                        int dataSize = int.Parse(DataLengthRegex().Replace(imageDataLocation, ""));

                        int size = 0;
                        imageState = new StateObject(dataSize);
                        // Reads until dataSize bytes have arrived, with each wait capped at three
                        // seconds. When a wait runs out, the loop stops with the bytes received so
                        // far, the payload is still marked complete, and the unfilled tail stays
                        // zero.
                        while (size < dataSize)
                        {
                            iar = socket.BeginReceive(imageState.SBuffer, size, dataSize - size, SocketFlags.None, null, imageState);
                            success = iar.AsyncWaitHandle.WaitOne(3000, true);
                            if (!success)
                                break;
                            size += socket.EndReceive(iar);
                        }
                        completeData = true;
                    }
                    catch
                    {
                        // This is fine, it just means we havent got the full data yet.  try again with some more data
                        measurementStarted = false;
                        spotMeasure = false;
                        completeData = false;
                        dataLocation = false;
                        lengthLocation = false;
                        identifierBegin = false;
                        identifierEnd = false;
                        imageDataLocation = "";
                        imageIdentifier = "";
                        continue;
                    }
                }
            }
        }
        catch (Exception e)
        {
            // Reached when Stop_Communications or StartCommunications closes the socket, or when
            // any other error occurs; the status is then set to Stopped so the stopper's wait
            // ends.
            RLog.Warning(e, "Error has caused Image Comms Thread to EXIT");
        }

        RLog.Info("Image Comms Thread EXIT");
        ImageCommsThreadActive = CommsStatus.Stopped;
        return Task.CompletedTask;
    }





    #endregion

    #region Comms Sorters
    /// <summary>
    /// Takes the command type and passes the data on to the correct function.
    /// </summary>
    /// <param name="inputPacket"></param>
    /// <param name="inputData"></param>
    private Task Kiss_Communications_Command_Tree(ROI_Packet inputPacket, byte[] inputData)
    {
        try
        {
            switch (inputPacket.command)
            {
                // Only a FULL_STATUS response is applied. Its BSON payload is populated straight
                // into this object, setting the JSON-named properties such as serial_number and
                // the calibration targets.
                case COMMAND.SETTINGS_RESPONSE:
                    if (inputPacket.subtype == SUBTYPE.FULL_STATUS)
                    {
                        using BsonDataReader br = new(new MemoryStream(inputData));
                        var serializer = new JsonSerializer();
                        serializer.Populate(br, this);
                    }
                    break;
                case COMMAND.MEASUREMENT_RESPONSE:  // Aesthetix is one module, so no need to worry about addressing.
                    switch (inputPacket.subtype)
                    {
                        // START replaces the previous result, so images that arrive afterwards are
                        // stored on the new one. Images that arrive earlier land on the old
                        // result, or are dropped if there has never been a START.
                        case SUBTYPE.START:
                            LastAesthetixResult = new CompositeResult();
                            break;
                        case SUBTYPE.FINISHED:      // ALWAYS COMES LAST.
                            try
                            {
                                using (BsonDataReader compositedata = new(new MemoryStream(inputData)))
                                {
                                    // Replace makes populated collections and objects replace
                                    // those already on the result instead of being merged into
                                    // them.
                                    var serializer = new JsonSerializer
                                    {
                                        ObjectCreationHandling = ObjectCreationHandling.Replace
                                    };
                                    // Without a START first there is no result to fill, so the
                                    // payload is skipped, but MeasurementReceived is still set
                                    // below.
                                    if (LastAesthetixResult != null)
                                    {
                                        serializer.Populate(compositedata, LastAesthetixResult);

                                        LastAesthetixResult.InstrumentSn = SerialNumber;
                                        // count adds 10 per 10 ms sleep, so the 20-second limit is
                                        // 2000 passes; time spent checking is not counted.
                                        int count = 0;
                                        var AllImagesObtained = false;
                                        var imagesGrabbedTimer = false;
                                        

                                        var missingNames = new List<string>();
                                        if (LastAesthetixResult != null && LastAesthetixResult.ImageNames != null)
                                        {
                                            // Blocks the command thread while the image thread
                                            // fills the result, checking every name the kernel
                                            // listed in ImageNames against its image field; names
                                            // with no case count as present. On the pass where
                                            // count reaches 20000, every name still missing is
                                            // collected and logged, and the wait ends without
                                            // those images.
                                            while (!AllImagesObtained)
                                            {
                                                if (count >= 20 * 1000) // 20 second timeout.
                                                {
                                                    imagesGrabbedTimer = true;
                                                }
                                                AllImagesObtained = true;
                                                foreach (var imageName in LastAesthetixResult.ImageNames)
                                                {
                                                    switch (imageName)
                                                    {
                                                        case "Hdr_Image":
                                                            if (LastAesthetixResult.HdrImageOriginal != null) continue;
                                                            AllImagesObtained = false;
                                                            if (imagesGrabbedTimer) missingNames.Add(imageName);
                                                            continue;
                                                        case "scratch_image":
                                                            if (LastAesthetixResult.ScratchImage != null) continue;
                                                            AllImagesObtained = false;
                                                            if (imagesGrabbedTimer) missingNames.Add(imageName);
                                                            continue;
                                                        case "scratch_overlay":
                                                            if (LastAesthetixResult.ScratchOverlay != null) continue;
                                                            AllImagesObtained = false;
                                                            if (imagesGrabbedTimer) missingNames.Add(imageName);
                                                            continue;
                                                        case "Sur_Image":
                                                            if (LastAesthetixResult.SurfaceImage != null) continue;
                                                            AllImagesObtained = false;
                                                            if (imagesGrabbedTimer) missingNames.Add(imageName);
                                                            continue;
                                                        case "sparkle_albedo":
                                                            if (LastAesthetixResult.SparkleAlbedoImage != null) continue;
                                                            AllImagesObtained = false;
                                                            if (imagesGrabbedTimer) missingNames.Add(imageName);
                                                            continue;
                                                        case "sparkle_reduced_0":
                                                            // Indexes the LED lists directly, so a null list or
                                                            // one shorter than the index throws. The catch below
                                                            // logs that as a measurement error, and
                                                            // MeasurementReceived is left unset.
                                                            if (LastAesthetixResult.LedSparkleImages![0] != null) continue;
                                                            AllImagesObtained = false;
                                                            if (imagesGrabbedTimer) missingNames.Add(imageName);
                                                            continue;
                                                        case "sparkle_reduced_1":
                                                            if (LastAesthetixResult.LedSparkleImages![1] != null) continue;
                                                            AllImagesObtained = false;
                                                            if (imagesGrabbedTimer) missingNames.Add(imageName);
                                                            continue;
                                                        case "sparkle_reduced_2":
                                                            if (LastAesthetixResult.LedSparkleImages![2] != null) continue;
                                                            AllImagesObtained = false;
                                                            if (imagesGrabbedTimer) missingNames.Add(imageName);
                                                            continue;
                                                        case "sparkle_reduced_3":
                                                            if (LastAesthetixResult.LedSparkleImages![3] != null) continue;
                                                            AllImagesObtained = false;
                                                            if (imagesGrabbedTimer) missingNames.Add(imageName);
                                                            continue;
                                                        case "sparkle_reduced_4":
                                                            if (LastAesthetixResult.LedSparkleImages![4] != null) continue;
                                                            AllImagesObtained = false;
                                                            if (imagesGrabbedTimer) missingNames.Add(imageName);
                                                            continue;
                                                        case "sparkle_reduced_5":
                                                            if (LastAesthetixResult.LedSparkleImages![5] != null) continue;
                                                            AllImagesObtained = false;
                                                            if (imagesGrabbedTimer) missingNames.Add(imageName);
                                                            continue;
                                                        case "sparkle_reduced_6":
                                                            if (LastAesthetixResult.LedSparkleImages![6] != null) continue;
                                                            AllImagesObtained = false;
                                                            if (imagesGrabbedTimer) missingNames.Add(imageName);
                                                            continue;
                                                        case "sparkle_overlay_0":
                                                            if (LastAesthetixResult.LedSparkleOverlays![0] != null) continue;
                                                            AllImagesObtained = false;
                                                            if (imagesGrabbedTimer) missingNames.Add(imageName);
                                                            continue;
                                                        case "sparkle_overlay_1":
                                                            if (LastAesthetixResult.LedSparkleOverlays![1] != null) continue;
                                                            AllImagesObtained = false;
                                                            if (imagesGrabbedTimer) missingNames.Add(imageName);
                                                            continue;
                                                        case "sparkle_overlay_2":
                                                            if (LastAesthetixResult.LedSparkleOverlays![2] != null) continue;
                                                            AllImagesObtained = false;
                                                            if (imagesGrabbedTimer) missingNames.Add(imageName);
                                                            continue;
                                                        case "sparkle_overlay_3":
                                                            if (LastAesthetixResult.LedSparkleOverlays![3] != null) continue;
                                                            AllImagesObtained = false;
                                                            if (imagesGrabbedTimer) missingNames.Add(imageName);
                                                            continue;
                                                        case "sparkle_overlay_4":
                                                            if (LastAesthetixResult.LedSparkleOverlays![4] != null) continue;
                                                            AllImagesObtained = false;
                                                            if (imagesGrabbedTimer) missingNames.Add(imageName);
                                                            continue;
                                                        case "sparkle_overlay_5":
                                                            if (LastAesthetixResult.LedSparkleOverlays![5] != null) continue;
                                                            AllImagesObtained = false;
                                                            if (imagesGrabbedTimer) missingNames.Add(imageName);
                                                            continue;
                                                        case "sparkle_overlay_6":
                                                            if (LastAesthetixResult.LedSparkleOverlays![6] != null) continue;
                                                            AllImagesObtained = false;
                                                            if (imagesGrabbedTimer) missingNames.Add(imageName);
                                                            continue;
                                                        case "Shape_Image":
                                                            if (LastAesthetixResult.ShapeImageOriginal != null) continue;
                                                            AllImagesObtained = false;
                                                            if (imagesGrabbedTimer) missingNames.Add(imageName);
                                                            continue;
                                                        case "Cell_Overlay":
                                                            if (LastAesthetixResult.CellOverlay != null) continue;
                                                            AllImagesObtained = false;
                                                            if (imagesGrabbedTimer) missingNames.Add(imageName);
                                                            continue;
                                                        case "Waviness_Image":
                                                            if (LastAesthetixResult.WavinessImage != null) continue;
                                                            AllImagesObtained = false;
                                                            if (imagesGrabbedTimer) missingNames.Add(imageName);
                                                            continue;
                                                        case "Spot_Image":
                                                            if (LastAesthetixResult.SpotImage != null) continue;
                                                            AllImagesObtained = false;
                                                            if (imagesGrabbedTimer) missingNames.Add(imageName);
                                                            continue;
                                                        case "Cross_Cut_Image":
                                                            if (LastAesthetixResult.CrossCutImage != null) continue;
                                                            AllImagesObtained = false;
                                                            if (imagesGrabbedTimer) missingNames.Add(imageName);
                                                            continue;
                                                        case "CC_Full_Overlay":
                                                            if (LastAesthetixResult.CrossCutFullOverlay != null) continue;
                                                            AllImagesObtained = false;
                                                            if (imagesGrabbedTimer) missingNames.Add(imageName);
                                                            continue;
                                                        case "CC_Found_Overlay":
                                                            if (LastAesthetixResult.CrossCutFoundOverlay != null) continue;
                                                            AllImagesObtained = false;
                                                            if (imagesGrabbedTimer) missingNames.Add(imageName);
                                                            continue;
                                                    }
                                                }
                                                if (imagesGrabbedTimer)
                                                {
                                                    RLog.Error($"Communications Measurement Timeout, Mia Images {string.Join(", ", missingNames)}");
                                                    break;
                                                }
                                                Thread.Sleep(10);
                                                count = count + 10;
                                            }
                                        }
                                    }
                                    
                                }

                                // Derives 3D plot data from the height image after the wait: pixel
                                // values as floats, flipped along Y, with rows, columns, minimum
                                // and maximum taken from that image and a fixed pixel size on both
                                // axes.
                                if (LastAesthetixResult?.ShapeImageOriginal != null)
                                {
                                    var heightData = SharedImageManipulation.Get_Pixel_Data_As_Float(LastAesthetixResult.ShapeImageOriginal);
                                    heightData = SharedImageManipulation.Inverse_Data_Y_Axis(heightData, LastAesthetixResult.ShapeImageOriginal.PixelHeight);
                                    LastAesthetixResult.Texture3DPlotData = new _3DPlotData(heightData);
                                    LastAesthetixResult.Texture3DPlotData.Rows = LastAesthetixResult.ShapeImageOriginal.PixelHeight;
                                    LastAesthetixResult.Texture3DPlotData.Columns = LastAesthetixResult.ShapeImageOriginal.PixelWidth;
                                    // Max and Min throw on empty height data; the catch below logs
                                    // this, and MeasurementReceived is left unset.
                                    LastAesthetixResult.Texture3DPlotData.MaxValue = LastAesthetixResult.Texture3DPlotData.HeightData.Max();
                                    LastAesthetixResult.Texture3DPlotData.MinValue = LastAesthetixResult.Texture3DPlotData.HeightData.Min();
                                    LastAesthetixResult.Texture3DPlotData.PixelSizeX = 0.0091522;
                                    LastAesthetixResult.Texture3DPlotData.PixelSizeY = 0.0091522;
                                }
                                // Set whether or not every image arrived, so a reader who sees it
                                // true may still find image fields null after a timeout.
                                MeasurementReceived = true;
                            }
                            catch (Exception e)
                            {
                                RLog.Error(e, "Communications Measurement Error");
                            }
                            break;
                    }
                    break;
                // Any calibration response, whatever its subtype, marks calibration as finished.
                case COMMAND.CALIBRATION_RESPONSE:
                    CalibrationFinished = true;
                    break;
                // ACK, MEASUREMENT_REQUEST and ERROR_RESPONSE are accepted and ignored.
                case COMMAND.ACK:   // Confirm older command has been received
                    break;
                case COMMAND.MEASUREMENT_REQUEST:
                    break;
                case COMMAND.ERROR_RESPONSE:
                    break;
            }
        }
        catch (Exception e)
        {
            RLog.Error(e, "Communications error in communications command tree.");
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Runs on the image thread. Measurement images are stored only when LastAesthetixResult exists
    /// and both LED lists hold exactly seven entries; otherwise they are dropped. Each image is
    /// built from the payload, with an overlay palette where one is given, frozen so other threads
    /// may read it, then stored. Live frames in the second switch are handled whatever state the
    /// result is in.
    /// </summary>
    private void Image_Communications_Command_Tree(string identifier, byte[] input)
    {
        if (LastAesthetixResult != null && LastAesthetixResult.LedSparkleImages != null && LastAesthetixResult.LedSparkleImages.Count == 7
            && LastAesthetixResult.LedSparkleOverlays != null && LastAesthetixResult.LedSparkleOverlays.Count == 7)
        {
            switch (identifier)
            {
                case "<sparkle_reduced_0>":
                    // A null image from the builder leaves the existing entry untouched, and the
                    // same holds for every case below.
                    if (SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input) is var sparkleFrame0 && sparkleFrame0 != null)
                    {
                        sparkleFrame0.Freeze();
                        LastAesthetixResult.LedSparkleImages[0] = sparkleFrame0;
                        LastAesthetixResult.LedSparkleImages[0].Freeze();
                    }
                    break;
                case "<sparkle_reduced_1>":
                    if (SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input) is var sparkleFrame1 && sparkleFrame1 != null)
                    {
                        sparkleFrame1.Freeze();
                        LastAesthetixResult.LedSparkleImages[1] = sparkleFrame1;
                        LastAesthetixResult.LedSparkleImages[1].Freeze();
                    }
                    break;
                case "<sparkle_reduced_2>":
                    if (SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input) is var sparkleFrame2 && sparkleFrame2 != null)
                    {
                        sparkleFrame2.Freeze();
                        LastAesthetixResult.LedSparkleImages[2] = sparkleFrame2;
                        LastAesthetixResult.LedSparkleImages[2].Freeze();
                    }
                    break;
                case "<sparkle_reduced_3>":
                    if (SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input) is var sparkleFrame3 && sparkleFrame3 != null)
                    {
                        sparkleFrame3.Freeze();
                        LastAesthetixResult.LedSparkleImages[3] = sparkleFrame3;
                        LastAesthetixResult.LedSparkleImages[3].Freeze();
                    }
                    break;
                case "<sparkle_reduced_4>":
                    if (SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input) is var sparkleFrame4 && sparkleFrame4 != null)
                    {
                        sparkleFrame4.Freeze();
                        LastAesthetixResult.LedSparkleImages[4] = sparkleFrame4;
                        LastAesthetixResult.LedSparkleImages[4].Freeze();
                    }
                    break;
                case "<sparkle_reduced_5>":
                    if (SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input) is var sparkleFrame5 && sparkleFrame5 != null)
                    {
                        sparkleFrame5.Freeze();
                        LastAesthetixResult.LedSparkleImages[5] = sparkleFrame5;
                        LastAesthetixResult.LedSparkleImages[5].Freeze();
                    }
                    break;
                case "<sparkle_reduced_6>":
                    if (SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input) is var sparkleFrame6 && sparkleFrame6 != null)
                    {
                        sparkleFrame6.Freeze();
                        LastAesthetixResult.LedSparkleImages[6] = sparkleFrame6;
                        LastAesthetixResult.LedSparkleImages[6].Freeze();
                    }
                    break;
                case "<sparkle_overlay_0>":
                    if (SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input, CustomBitmapPalettes.SparkleOverlayPalette) is var overlay0 && overlay0 != null)
                    {
                        overlay0.Freeze();
                        LastAesthetixResult.LedSparkleOverlays[0] = overlay0;
                        LastAesthetixResult.LedSparkleOverlays[0].Freeze();
                    }
                    break;
                case "<sparkle_overlay_1>":
                    if (SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input, CustomBitmapPalettes.SparkleOverlayPalette) is var overlay1 && overlay1 != null)
                    {
                        overlay1.Freeze();
                        LastAesthetixResult.LedSparkleOverlays[1] = overlay1;
                        LastAesthetixResult.LedSparkleOverlays[1].Freeze();
                    }
                    break;
                case "<sparkle_overlay_2>":
                    if (SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input, CustomBitmapPalettes.SparkleOverlayPalette) is var overlay2 && overlay2 != null)
                    {
                        overlay2.Freeze();
                        LastAesthetixResult.LedSparkleOverlays[2] = overlay2;
                        LastAesthetixResult.LedSparkleOverlays[2].Freeze();
                    }
                    break;
                case "<sparkle_overlay_3>":
                    if (SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input, CustomBitmapPalettes.SparkleOverlayPalette) is var overlay3 && overlay3 != null)
                    {
                        overlay3.Freeze();
                        LastAesthetixResult.LedSparkleOverlays[3] = overlay3;
                        LastAesthetixResult.LedSparkleOverlays[3].Freeze();
                    }
                    break;
                case "<sparkle_overlay_4>":
                    if (SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input, CustomBitmapPalettes.SparkleOverlayPalette) is var overlay4 && overlay4 != null)
                    {
                        overlay4.Freeze();
                        LastAesthetixResult.LedSparkleOverlays[4] = overlay4;
                        LastAesthetixResult.LedSparkleOverlays[4].Freeze();
                    }
                    break;
                case "<sparkle_overlay_5>":
                    if (SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input, CustomBitmapPalettes.SparkleOverlayPalette) is var overlay5 && overlay5 != null)
                    {
                        overlay5.Freeze();
                        LastAesthetixResult.LedSparkleOverlays[5] = overlay5;
                        LastAesthetixResult.LedSparkleOverlays[5].Freeze();
                    }
                    break;
                case "<sparkle_overlay_6>":
                    if (SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input, CustomBitmapPalettes.SparkleOverlayPalette) is var overlay6 && overlay6 != null)
                    {
                        overlay6.Freeze();
                        LastAesthetixResult.LedSparkleOverlays[6] = overlay6;
                        LastAesthetixResult.LedSparkleOverlays[6].Freeze();
                    }
                    break;
                case "<scratch_image>":
                    if (SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input) is var scratchImg && scratchImg != null)
                    {
                        scratchImg.Freeze();
                        LastAesthetixResult.ScratchImage = scratchImg;
                        LastAesthetixResult.ScratchImage.Freeze();
                    }
                    break;
                case "<scratch_overlay>":
                    if (SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input, CustomBitmapPalettes.ScratchOverlayPalette) is var scratchOverlay && scratchOverlay != null)
                    {
                        scratchOverlay.Freeze();
                        LastAesthetixResult.ScratchOverlay = scratchOverlay;
                        LastAesthetixResult.ScratchOverlay.Freeze();
                    }
                    break;
                case "<scratch_horizontal>":
                    if (SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input, CustomBitmapPalettes.ScratchHorizontalOverlayPalette) is var horizontalScratchOverlay && horizontalScratchOverlay != null)
                    {
                        horizontalScratchOverlay.Freeze();
                        LastAesthetixResult.ScratchHorizontalOverlay = horizontalScratchOverlay;
                        LastAesthetixResult.ScratchHorizontalOverlay.Freeze();
                    }
                    break;
                case "<scratch_vertical>":
                    if (SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input, CustomBitmapPalettes.ScratchVerticalOverlayPalette) is var verticalScratchOverlay && verticalScratchOverlay != null)
                    {
                        verticalScratchOverlay.Freeze();
                        LastAesthetixResult.ScratchVerticalOverlay = verticalScratchOverlay;
                        LastAesthetixResult.ScratchVerticalOverlay.Freeze();
                    }
                    break;
                case "<Sur_Image>":
                    if (SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input) is var surfaceImg && surfaceImg != null)
                    {
                        // Only the surface, waviness and spot images are cropped before storing,
                        // each with its own fixed bounds.
                        surfaceImg = SharedImageManipulation.Crop_Image_Data(surfaceImg, 518, 517, 207, 180);
                        surfaceImg.Freeze();
                        LastAesthetixResult.SurfaceImage = surfaceImg;
                        LastAesthetixResult.SurfaceImage.Freeze();
                    }
                    break;
                case "<sparkle_albedo>":
                    if (SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input) is var sparkleAlbedo && sparkleAlbedo != null)
                    {
                        sparkleAlbedo.Freeze();
                        LastAesthetixResult.SparkleAlbedoImage = sparkleAlbedo;
                        LastAesthetixResult.SparkleAlbedoImage.Freeze();
                    }
                    break;
                case "<Shape_Image>":
                    if (SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input) is var shapeImage && shapeImage != null)
                    {
                        shapeImage.Freeze();
                        LastAesthetixResult.ShapeImageOriginal = shapeImage;
                        LastAesthetixResult.ShapeImageOriginal.Freeze();
                    }
                    break;
                case "<Cell_Overlay>":
                    if (SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input, CustomBitmapPalettes.ShapeFromShadePalette) is var cellOverlay && cellOverlay != null)
                    {
                        cellOverlay.Freeze();
                        LastAesthetixResult.CellOverlay = cellOverlay;
                        LastAesthetixResult.CellOverlay.Freeze();
                    }
                    break;
                case "<Hdr_Image>":
                    if (SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input) is var hdrImage && hdrImage != null)
                    {
                        hdrImage.Freeze();
                        LastAesthetixResult.HdrImageOriginal = hdrImage;
                        LastAesthetixResult.HdrImageOriginal.Freeze();
                    }
                    break;
                case "<Waviness_Image>":
                    if (SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input) is var wavImage && wavImage != null)
                    {
                        wavImage = SharedImageManipulation.Crop_Image_Data(wavImage, 0, 0, 0, 1100);
                        wavImage.Freeze();
                        LastAesthetixResult.WavinessImage = wavImage;
                        LastAesthetixResult.WavinessImage.Freeze();
                    }
                    break;
                case "<Spot_Image>":
                    if (SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input) is var spotImage && spotImage != null)
                    {
                        spotImage = SharedImageManipulation.Crop_Image_Data(spotImage, 0, 0, 850, 250);
                        spotImage.Freeze();
                        LastAesthetixResult.SpotImage = spotImage;
                        LastAesthetixResult.SpotImage.Freeze();
                    }
                    break;
                case "<Cross_Cut_Image>":
                    if (SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input) is var ccImage && ccImage != null)
                    {
                        ccImage.Freeze();
                        LastAesthetixResult.CrossCutImage = ccImage;
                        LastAesthetixResult.CrossCutImage.Freeze();
                    }
                    break;
                case "<CC_Full_Overlay>":
                    if (SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input, CustomBitmapPalettes.CrossCutFullOverlayPalette) is var ccFullOverlay && ccFullOverlay != null)
                    {
                        ccFullOverlay.Freeze();
                        LastAesthetixResult.CrossCutFullOverlay = ccFullOverlay;
                        LastAesthetixResult.CrossCutFullOverlay.Freeze();
                    }
                    break;
                case "<CC_Found_Overlay>":
                    if (SharedImageManipulation.Create_Image_From_Aesthetix_Byte_Array(input, CustomBitmapPalettes.CrossCutFoundOverlayPalette) is var ccFoundOverlay && ccFoundOverlay != null)
                    {
                        ccFoundOverlay.Freeze();
                        LastAesthetixResult.CrossCutFoundOverlay = ccFoundOverlay;
                        LastAesthetixResult.CrossCutFoundOverlay.Freeze();
                    }
                    break;
            }
            
        }

        // Live frames: the first 16 bytes are a header that sizes the reused bitmap, and the rest
        // is written as its pixels under the matching lock.
        switch (identifier)
        {
            case "<Spec_Image>":
                // A payload shorter than the header is logged and dropped, and the updated flag is
                // not set.
                if(input.Length < 16)
                {
                    RLog.Warning("Input array is too small to contain a valid header.");
                    return;
                }
                var header = input.AsSpan(0, 16);
                lock (_specLock)
                {                        
                    _specImageLastFrame = SharedImageManipulation.UpdateWritableBitmapPropertiesFromAesthetixByteArray(header, null, _specImageLastFrame);
                    // WritePixels takes the row stride from the bitmap itself, so the payload
                    // after the header must hold at least PixelHeight rows of that stride.
                    // Otherwise the call throws, which ends the image thread.
                    _specImageLastFrame.WritePixels(new Int32Rect(0, 0, _specImageLastFrame.PixelWidth, _specImageLastFrame.PixelHeight), input.AsSpan(16).ToArray(), _specImageLastFrame.BackBufferStride, 0);
                    // Frozen so threads other than the image thread may use it, as WPF allows only
                    // for frozen objects; the same field is handed to the header helper with the
                    // next payload.
                    _specImageLastFrame.Freeze();
                }
                // Set after the lock is released.
                IsSpecImageUpdated = true;
                break;
            case "<Aspec_Image>":
                if (input.Length < 16)
                {
                    RLog.Warning("Input array is too small to contain a valid header.");
                    return;
                }
                var aspecHeader = input.AsSpan(0, 16);
                lock (_aspecLock)
                {
                    _aspecImageLastFrame = SharedImageManipulation.UpdateWritableBitmapPropertiesFromAesthetixByteArray(aspecHeader, null, _aspecImageLastFrame);
                    _aspecImageLastFrame.WritePixels(new Int32Rect(0, 0, _aspecImageLastFrame.PixelWidth, _aspecImageLastFrame.PixelHeight), input.AsSpan(16).ToArray(), _aspecImageLastFrame.BackBufferStride, 0);
                    _aspecImageLastFrame.Freeze();
                }
                IsAspecImageUpdated = true;
                break;
        }
    }

    /// <summary>
    /// PNG encoding of the latest image frame.
    /// </summary>
    /// <returns>The PNG bytes and their MIME type. The bytes are empty when no frame has been received.</returns>
    public (byte[] imageBytes, string mimeType) GetAspecPngImage()
    {
        using var image = new MemoryStream();
        var encoder = new PngBitmapEncoder();
        lock (_aspecLock)
        {
            if (_aspecImageLastFrame is { } aspecPlotData)
            {
                encoder.Frames.Add(BitmapFrame.Create(aspecPlotData));
            }
            else
            {
                return (Array.Empty<byte>(), "image/png");
            }
        }
       encoder.Save(image);
       return (image.ToArray(), "image/png");
    }

    /// <summary>
    /// Same as GetAspecPngImage, for the other live frame and its lock.
    /// </summary>
    public (byte[] imageBytes, string mimeType) GetSpecPngImage()
    {
        using var image = new MemoryStream();
        var encoder = new PngBitmapEncoder();
        lock (_specLock)
        {
            if (_specImageLastFrame is { } plotData)
            {
                encoder.Frames.Add(BitmapFrame.Create(plotData));
            }
            else
            {
                return (Array.Empty<byte>(), "image/png");
            }
        }
        encoder.Save(image);
        return (image.ToArray(), "image/png");
    }

    #endregion

    /// <summary>
    /// Set by KernelStartUp and reset to null by the process's Exited handler, so readers must
    /// expect null once the kernel has exited.
    /// </summary>
    public Process? KernelProcess { get; set; }

    /// <summary>
    /// Before any start in this session it kills every matching process at once. After a start it
    /// first polls every 100 ms, for up to 20 seconds, for them to exit on their own. Any failure,
    /// such as Kill being refused, is swallowed.
    /// </summary>
    private async Task StopExistingInstance()
    {
        try
        {
            // Processes are matched by name alone, so any process with that name is waited on and
            // killed, not only one started here.
            var aesthetixProcesses = Process.GetProcessesByName("Aesthetix").ToList();
            var sw = new Stopwatch();
            sw.Start();
            while (_kernelHasBeenStartedOnce && aesthetixProcesses.Count > 0 && sw.ElapsedMilliseconds < 1000 * 20)
            {
                await Task.Delay(100);
                aesthetixProcesses = Process.GetProcessesByName("Aesthetix").ToList();
            }
            sw.Stop();
            foreach (var p in aesthetixProcesses)
            {
                if (!p.HasExited)
                {
                    Console.WriteLine($"Killing {p.ProcessName} ({p.Id})...");
                    p.Kill();
                }
            }
        }
        catch (Exception)
        {
            //  Dont care if this fails.
        }
    }

    /// <summary>
    /// Needs to be called before connecting to the KernelMainPort
    /// </summary>
    /// <param name="settingsPath"></param>
    /// <param name="logPath"></param>
    public async Task KernelStartUp(string settingsPath, string logPath)
    {
        await StopExistingInstance();
        // Set before launch so the next call waits for this kernel to exit before killing it.
        _kernelHasBeenStartedOnce = true;

        // kernelStartUp stays true until the kernel reports that communications are ready.
        bool kernelStartUp = true;
        bool kernelError = false;

        KernelProcess = new Process();

        // The lib folder sits beside the current directory, in its parent, and the first subfolder
        // holding an h-id file is taken as the library root. A missing lib folder makes
        // GetDirectories throw before the check below.
        var dllLibFolder = Path.Combine(Path.GetDirectoryName(Environment.CurrentDirectory)!, "lib");
        string? halconDirectory = null;
        var directories = Directory.GetDirectories(dllLibFolder);
        foreach (var directory in directories)
        {
            var path = Path.Combine(directory, "h-id");
            if (File.Exists(path))
            {
                halconDirectory = directory;
                break;
            }
        }

        if (halconDirectory == null)
        {
            throw new DeviceConnectException(ErrorCodes.E18HalconDirectoryNotFound, $"hlib not found in {dllLibFolder}.");
        }

        // The kernel finds its imaging library through these variables, which are set for the
        // child process only.
        // They replace inherited values, and the library folder goes in front of the inherited
        // search path.
        KernelProcess.StartInfo.Environment["HALCONROOT"] = halconDirectory;
        KernelProcess.StartInfo.Environment["HALCONARCH"] = "x64-win64";
        KernelProcess.StartInfo.Environment["PATH"] = Path.Combine(halconDirectory, "bin", "x64-win64") + Path.PathSeparator + KernelProcess.StartInfo.Environment["PATH"];

        // The working directory and executable come from the current directory itself, unlike the
        // library folder, which comes from its parent.
        KernelProcess.StartInfo.WorkingDirectory = Path.Combine(Environment.CurrentDirectory, "Aesthetix_Kernel", "bin");
        KernelProcess.StartInfo.FileName = Path.Combine(KernelProcess.StartInfo.WorkingDirectory, "Aesthetix.exe");
        if (!File.Exists(KernelProcess.StartInfo.FileName))
        {
            throw new DeviceConnectException(ErrorCodes.E19AesthetixExeNotFound, $"Aesthetix.exe not found in {KernelProcess.StartInfo.WorkingDirectory}.");
        }

        // There are four argument shapes. The -s option with the quoted settings path is added
        // only when settingsPath is not exactly empty, and -l with the quoted log path only when
        // logPath is neither null nor empty, so a null settingsPath still adds -s with empty
        // quotes.
        KernelProcess.StartInfo.Arguments = (
            settingsPath == "" ?
                (string.IsNullOrEmpty(logPath) ? "-p password" : $"-p password -l \"{logPath}\"") :
                (string.IsNullOrEmpty(logPath) ? $"-p password -s \"{settingsPath}\"" : $"-p password -s \"{settingsPath}\" -l \"{logPath}\"")
            );

        // Output is redirected so the stage lines can be read below; once started, both streams
        // are read asynchronously so the kernel does not stall on a full pipe.
        KernelProcess.StartInfo.RedirectStandardOutput = true;
        KernelProcess.StartInfo.RedirectStandardError = true;
        KernelProcess.StartInfo.CreateNoWindow = true;


        // If the kernel library creates a command prompt,
        // it also seems to kill this thread, which kills the end start comms thread,
        // and that kills this software.
        // Re-direct the and output and error so we can view in our log if necessary
        KernelClosed = false;
        KernelProcess.EnableRaisingEvents = true;
        // May run on another thread when the kernel exits, so KernelProcess can become null at any
        // point after the start.
        KernelProcess.Exited += (_, _) =>
        {
            KernelClosed = true;
            KernelProcess = null;
        };

        // The first non-empty error line while the kernel is open fails the start through
        // kernelError and closes this side's handle. Later lines are ignored because KernelClosed
        // is then true. Close releases the Process object, not the kernel itself.
        KernelProcess.ErrorDataReceived += (_, e) =>
        {
            if (KernelClosed || string.IsNullOrEmpty(e.Data)) { return; }
            RLog.Error("Aesthetix error data received: " + e.Data);
            kernelError = true;
            KernelProcess?.Close();
            KernelClosed = true;
        };

        // Each line is tested for all three stage markers and echoed to the console; only the
        // STAGE 3 ready line ends the wait in KernelStartUp.
        KernelProcess.OutputDataReceived += (object _, DataReceivedEventArgs e) =>
        {
            if (e.Data?.Contains("STAGE 1") == true)
            {
                KernelStage = "Stage 1: Starting";
            }

            if (e.Data?.Contains("STAGE 2") == true)
            {
                KernelStage = "Stage 2: Hardware Initialized";
            }
            if (e.Data?.Contains("STAGE 3 :: COMMS READY") == true)
            {
                KernelStage = "Stage 3: Communications Ready";
                kernelStartUp = false;
            }

            Console.WriteLine(e.Data);
        };


        // Reading starts only after Start, as BeginOutputReadLine and BeginErrorReadLine need a
        // started process.
        KernelProcess.Start();
        KernelProcess.BeginOutputReadLine();
        KernelProcess.BeginErrorReadLine();

        // Wait for launch
        int count = 0;
        var currentStage = "";
        // Waits until the kernel prints "STAGE 3 :: COMMS READY" or writes to standard error, for
        // up to 15 seconds counted in passes of 300 ms. Standard error output fails the start.
        while (kernelStartUp && !kernelError)
        {
            // Logs a stage only when it differs from the last one logged.
            if(KernelStage != currentStage)
            {
                RLog.Info("Aesthetix Kernel: " + KernelStage);
                currentStage = KernelStage;
            }
            

            // count grows by 300 per pass, so the timeout fires on the 50th pass, when count
            // reaches 15000.
            count += 300;
            Thread.Sleep(300);
            if (count >= 15 * 1000)
            {
                RLog.Error("Kernel Start Error Timeout");
                throw new DeviceConnectException("Kernel Start Error Timeout");
            }
        }

        // Reached when the loop ended because of standard error output rather than the ready line.
        if (kernelError)
            throw new DeviceConnectException("Kernel Start Error");
    }

    #region Send Command

    /// <summary>
    /// Encodes the string as UTF-8, frames it through the wrapper in a buffer of payload length
    /// plus 100 bytes, and sends the whole buffer on the command socket. An empty string sends a
    /// 100-byte buffer with no payload. Nothing happens while the socket is missing or unbound, and
    /// send errors are logged, not thrown.
    /// </summary>
    public unsafe void Send_Data(COMMAND command, SUBTYPE subtype, string dataString)
    {
        if (_kernelMainSocket != null && _kernelMainSocket.LocalEndPoint != null)
        {
            try
            {
                byte[] sendData = Encoding.UTF8.GetBytes(dataString);
                // Source and target are both taken from this socket's local address, so on
                // loopback both carry the same value.
                int srcAddr = IpStringToIntConverter(((IPEndPoint?)_kernelMainSocket.LocalEndPoint)!.Address.ToString());
                int trgAddr = IpStringToIntConverter(((IPEndPoint?)_kernelMainSocket.LocalEndPoint)!.Address.ToString());
                byte[] kissData;
                if (sendData.Length > 0)
                {
                    // The payload is copied to the front of the buffer, and Generate_Command works
                    // on this buffer in place through the pointer with the payload length; the 100
                    // extra bytes are room beyond the payload.
                    kissData = new byte[100 + (sendData.Length)];
                    Array.Copy(sendData, 0, kissData, 0, sendData.Length);
                    fixed (byte* dataPtr = kissData)
                    {
                        Comunications_Wrapper.Generate_Command(srcAddr, trgAddr, (int)command, (int)subtype, dataPtr, sendData.Length);

                    }
                }
                else
                {
                    kissData = new byte[100];
                    fixed (byte* dataPtr = kissData)
                    {
                        Comunications_Wrapper.Generate_Command(srcAddr, trgAddr, (int)command, (int)subtype, dataPtr, 0);
                    }
                }
                // Send is given the whole array, including any bytes the wrapper left unused.
                _kernelMainSocket.Send(kissData);
            }
            catch (Exception e)
            {
                RLog.Error(e, "Cannot send command and or data string");
            }
        }
    }

    /// <summary>
    /// Used for very large byte object data sending.
    /// </summary>
    /// <param name="command"></param>
    /// <param name="subtype"></param>
    /// <param name="data"></param>
    public unsafe void Send_Data(COMMAND command, SUBTYPE subtype, byte[] data)
    {
        if (_kernelMainSocket != null && _kernelMainSocket.LocalEndPoint != null)
        {
            try
            {
                int srcAddr = IpStringToIntConverter(((IPEndPoint?)_kernelMainSocket.LocalEndPoint)!.Address.ToString());
                int trgAddr = IpStringToIntConverter(((IPEndPoint?)_kernelMainSocket.LocalEndPoint)!.Address.ToString());

                byte[] kissData;
                if (data.Length > 0)
                {
                    kissData = new byte[100 + (data.Length)];
                    Array.Copy(data, 0, kissData, 0, data.Length);

                    fixed (byte* dataPtr = kissData)
                    {
                        Comunications_Wrapper.Generate_Command(srcAddr, trgAddr, (int)command, (int)subtype, dataPtr, data.Length);
                    }

                }
                else
                {
                    kissData = new byte[100];
                    fixed (byte* dataPtr = kissData)
                    {
                        Comunications_Wrapper.Generate_Command(srcAddr, trgAddr, (int)command, (int)subtype, dataPtr, 0);
                    }
                }

                _kernelMainSocket.Send(kissData);
            }
            catch (Exception e)
            {
                RLog.Error(e, "Cannot send command and or data array");
            }
        }
    }

    #endregion

    /// <summary>
    /// Matches every character that is not a digit, space or hyphen; the image receiver replaces
    /// the matches with nothing before parsing the length.
    /// </summary>
    [GeneratedRegex("[^0-9 -]")]
    private static partial Regex DataLengthRegex();
}
