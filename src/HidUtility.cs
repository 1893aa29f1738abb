using System;
using System.Linq;
using System.Text;
using HidSharp;

namespace CalleVan
{
    /// <summary>
    /// The link to the keyboard over USB HID. Callers make one per operation and call Init first.
    /// Every command opens the device, sends its reports and closes it again, and returns 0 for
    /// success and a HID_ error code otherwise; no exception leaves this class.
    /// </summary>
    public class HidUtility
    {
        // Report layout: byte 0 the report id, byte 1 the command, then its arguments, zero padded
        // to REPORT_LENGTH. Only the keyboard's command interface has output reports this long.
        private const byte REPORT_ID = 0x00;
        private const int REPORT_LENGTH = 65;
        private const int TIMEOUT_MS = 1000;

        private const byte CMD_GET_FIRMWARE = 0x01;      // answer: command, length, ASCII text
        private const byte CMD_LOAD_FACTORY = 0x02;
        private const byte CMD_ERASE_MACRO = 0x03;
        private const byte CMD_WRITE_MACRO = 0x04;       // total length, offset, count, data
        private const byte CMD_SET_LED_MODE = 0x05;      // mode, colour, brightness, speed
        private const byte CMD_SET_LED_COLOR = 0x06;     // key index, red, green, blue
        private const byte CMD_SAVE_LED_COLOR = 0x07;
        private const byte CMD_MUSIC_LEVELS = 0x08;      // six levels
        private const int WRITE_MACRO_HEADER = 5;        // report id, command, total, offset, count

        private const int HID_OK = 0;
        private const int HID_NO_DEVICE = 1;
        private const int HID_OPEN_FAILED = 2;
        private const int HID_IO_ERROR = 3;
        private const int HID_TIMEOUT = 4;
        private const int HID_LAYER_FAILED = 5;

        private readonly int _vid;
        private readonly int _pid;
        private HidDevice _device;

        public HidUtility(int vid, int pid)
        {
            _vid = vid;
            _pid = pid;
        }

        /// <summary>
        /// Finds the keyboard's command interface and checks that it opens.
        /// </summary>
        public int Init()
        {
            try
            {
                _device = DeviceList.Local.GetHidDevices(_vid, _pid).FirstOrDefault(d => d.GetMaxOutputReportLength() >= REPORT_LENGTH);
            }
            catch (Exception)
            {
                _device = null;
                return HID_LAYER_FAILED;
            }
            if (_device == null)
            {
                return HID_NO_DEVICE;
            }
            return run(stream => HID_OK);
        }

        /// <summary>
        /// The keyboard's answer, or "" when there is none.
        /// </summary>
        public string getFirmwareVersion()
        {
            string version = "";
            run(stream =>
            {
                send(stream, CMD_GET_FIRMWARE);
                byte[] answer = new byte[_device.GetMaxInputReportLength()];
                int read = stream.Read(answer, 0, answer.Length);
                if (read > 3 && answer[1] == CMD_GET_FIRMWARE)
                {
                    version = Encoding.ASCII.GetString(answer, 3, Math.Min(answer[2], read - 3));
                }
                return HID_OK;
            });
            return version;
        }

        public int loadFactoryDefault()
        {
            return run(stream => send(stream, CMD_LOAD_FACTORY));
        }

        public int eraseMacro()
        {
            return run(stream => send(stream, CMD_ERASE_MACRO));
        }

        /// <summary>
        /// Sends the first numData bytes of data, the key index first, in as many reports as they
        /// need.
        /// </summary>
        public int writeMacro(byte[] data, byte numData)
        {
            return run(stream =>
            {
                int offset = 0;
                do
                {
                    int count = Math.Min(numData - offset, REPORT_LENGTH - WRITE_MACRO_HEADER);
                    byte[] args = new byte[3 + count];
                    args[0] = numData;
                    args[1] = (byte)offset;
                    args[2] = (byte)count;
                    Array.Copy(data, offset, args, 3, count);
                    send(stream, CMD_WRITE_MACRO, args);
                    offset += count;
                } while (offset < numData);
                return HID_OK;
            });
        }

        public int setLedMode(byte mode, byte color, byte brightness, byte speed)
        {
            return run(stream => send(stream, CMD_SET_LED_MODE, mode, color, brightness, speed));
        }

        public int setLedCustomizedColor(byte index, byte r, byte g, byte b)
        {
            return run(stream => send(stream, CMD_SET_LED_COLOR, index, r, g, b));
        }

        public int saveLedColor()
        {
            return run(stream => send(stream, CMD_SAVE_LED_COLOR));
        }

        public int writeMusic(byte[] levels)
        {
            return run(stream => send(stream, CMD_MUSIC_LEVELS, levels));
        }

        private static int send(HidStream stream, byte command, params byte[] args)
        {
            byte[] report = new byte[REPORT_LENGTH];
            report[0] = REPORT_ID;
            report[1] = command;
            Array.Copy(args, 0, report, 2, args.Length);
            stream.Write(report);
            return HID_OK;
        }

        /// <summary>
        /// Opens the device for one command and closes it afterwards, turning failures into codes.
        /// </summary>
        private int run(Func<HidStream, int> command)
        {
            if (_device == null)
            {
                return HID_NO_DEVICE;
            }
            HidStream stream;
            try
            {
                if (!_device.TryOpen(out stream))
                {
                    return HID_OPEN_FAILED;
                }
            }
            catch (Exception)
            {
                return HID_LAYER_FAILED;
            }
            using (stream)
            {
                try
                {
                    stream.ReadTimeout = TIMEOUT_MS;
                    stream.WriteTimeout = TIMEOUT_MS;
                    return command(stream);
                }
                catch (TimeoutException)
                {
                    return HID_TIMEOUT;
                }
                catch (Exception)
                {
                    return HID_IO_ERROR;
                }
            }
        }
    }
}
