using OsmModbusController;
using OsmModbusController.Exceptions;
using System;
using System.Windows;
using System.Xml;
using System.Threading;
using System.Windows.Forms;
using System.IO.Ports;
using System.Globalization;

namespace Configurator
{
    public class DataFeeder
    {
		/// <summary>
		/// Inside this class the field hides WPF's MessageBox, so every Show call goes through this
		/// replaceable, shared instance.
		/// </summary>
		public static IMessageBox MessageBox = new DefaultMessageBox();

        /// <summary>
        /// Created by Init; every typed helper dereferences it, so none of them may be called
        /// before Init has run.
        /// </summary>
        private ModbusDriver _modbusDriver;
        /// <summary>
        /// Converted with Convert.ToByte on every access, so a value outside 0 to 255 throws
        /// OverflowException at the first read or write, not in Init.
        /// </summary>
        private int slaveAddress;

        public DataFeeder()
        {
        }


        /// <summary>
        /// Returns true only when Connect succeeds; bSilent suppresses both error dialogs but not
        /// the false result.
        /// </summary>
        public bool Init(string portname, int baud, Parity parity, int databits, StopBits stopbits, int address, int timeout, bool bSilent = false)
        {
            if (String.IsNullOrEmpty(portname))
            {
                if (!bSilent) { MessageBox.Show("Порт не задан", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error); }
                return false;
            }
            try
            {
                // If Connect throws, the field keeps this unconnected driver along with the stored
                // address, and the method returns false.
                _modbusDriver = new ModbusDriver(portname, baud, parity, databits, stopbits);
                _modbusDriver.TimeOut = timeout;
                slaveAddress = address;
                _modbusDriver.Connect();
                return true;
            }
			catch (Exception ex)
            {
                if (!bSilent) { MessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error); }
            }
            return false;
        }

        /// <summary>
        /// Always reports a disconnect failure in a dialog, with no silent option; the field is not
        /// cleared, so the driver stays assigned afterwards.
        /// </summary>
        public void Uninit()
        {
            try
            {
                _modbusDriver.Disconnect();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Works independently of Init and _modbusDriver: it opens its own SerialPort with the
        /// given settings, builds an RTU master on it and sets coil 64 to true on the given slave,
        /// and the using blocks release both. Any failure, including failing to open the port or an
        /// address outside 0 to 255, is shown in a dialog and returns false.
        /// </summary>
        public bool EnableEepromWrite(string portname, int baud, Parity parity, int databits, StopBits stopbits, int address, int timeout)
        {
            try
            {
                using (SerialPort port = new SerialPort(portname))
                {
                    port.BaudRate = baud; port.DataBits = databits; port.Parity = parity; port.StopBits = stopbits;
                    port.ReadTimeout = timeout;
                    port.WriteTimeout = timeout;
                    port.Open();
                    using (Modbus.Device.IModbusSerialMaster modbus = Modbus.Device.ModbusSerialMaster.CreateRtu(port))
                    {
                        modbus.WriteSingleCoil(System.Convert.ToByte(address), 64, true);
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Unlike the UInt16 overload, this one shows register-write and no-response failures in a
        /// dialog and swallows them; an addr outside 0 to 65535 still throws OverflowException from
        /// Convert.ToUInt16, which is not caught here.
        /// </summary>
        public void WriteByte(int addr, byte value)
        {
            try
            {
                _modbusDriver.HoldingRegister.WriteByte(System.Convert.ToByte(slaveAddress), System.Convert.ToUInt16(addr), value);
            }
            catch (RegisterWritingException ex_rdn)
            {
                MessageBox.Show(ex_rdn.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (DeviceIsNotRespondingException ex_dnr)
            {
                MessageBox.Show(ex_dnr.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The typed reads pass straight through to the driver and let every exception propagate,
        /// so the XML passes decide how failures are handled.
        /// </summary>
        public byte ReadByte(UInt16 addr)
        {
            return _modbusDriver.HoldingRegister.ReadByte(System.Convert.ToByte(slaveAddress), addr);
        }

        public UInt16 ReadUInt16(UInt16 addr)
        {
            return _modbusDriver.HoldingRegister.ReadUInt16(System.Convert.ToByte(slaveAddress), addr);
        }

        public UInt32 ReadUInt32(UInt16 addr)
        {
            return _modbusDriver.HoldingRegister.ReadUInt32(System.Convert.ToByte(slaveAddress), addr);
        }

        public Int16 ReadInt16(UInt16 addr)
        {
            return _modbusDriver.HoldingRegister.ReadInt16(System.Convert.ToByte(slaveAddress), addr);
        }

        public Int32 ReadInt32(UInt16 addr)
        {
            return _modbusDriver.HoldingRegister.ReadInt32(System.Convert.ToByte(slaveAddress), addr);
        }

        /// <summary>
        /// The null binds to the IProgress overload, so this runs the pass without cancellation
        /// checks.
        /// </summary>
        public bool ReadXmlData(XmlElement[] list, bool IsSetup1 = true)
        {
            return ReadXmlData(list, null, IsSetup1);
        }

        /// <summary>
        /// Delegates to the cancellable pass with no progress reporting.
        /// </summary>
        public bool ReadXmlData(XmlElement[] list, CancellationToken token, bool IsSetup1 = true)
        {
            return ReadXmlData(list, null, IsSetup1, token);
        }

        #region helpers
        /// <summary>
        /// Follows one level of ref. An element with ref="12" reads from the first item whose
        /// number is 12, or from itself when none matches, and the found item's own ref is not
        /// followed. The ref text is placed inside single quotes in the XPath, so a ref containing
        /// an apostrophe makes an invalid expression and SelectSingleNode throws.
        /// </summary>
        public static string GetItemAttribute(XmlElement element, string attribute)
        {
            XmlElement curElement = element;

            var refAttr = curElement.GetAttribute("ref");
            if (!string.IsNullOrEmpty(refAttr))
            {
                var node = curElement.OwnerDocument.SelectSingleNode($"//item[@number='{refAttr}']");
                if (node != null)
                    curElement = (XmlElement)node;
            }
            return curElement.GetAttribute(attribute);
        }

        /// <summary>
        /// Resolves ref the same way as GetItemAttribute, so the value lands on the shared numbered
        /// item and every element referring to that item sees the change.
        /// </summary>
        public static void SetItemAttribute(XmlElement element, string attribute, string value)
        {
            XmlElement curElement = element;

            var refAttr = curElement.GetAttribute("ref");
            if (!string.IsNullOrEmpty(refAttr))
            {
                var node = curElement.OwnerDocument.SelectSingleNode($"//item[@number='{refAttr}']");
                if (node != null)
                    curElement = (XmlElement)node;
            }
            curElement.SetAttribute(attribute, value);
        }
        #endregion



        /// <summary>
        /// Returns true when the loop finishes, even if some items hit a register-read error and
        /// were skipped. Returns false when any other error escapes the per-item catch and ends the
        /// pass early. Cancellation disconnects the driver and rethrows, so the caller must call
        /// Init again before further use.
        /// </summary>
        public bool ReadXmlData(XmlElement[] list, IProgress<int> progress, bool isSetup1, CancellationToken token)
        {
            int numDone = 0;
            // Setup 1 values are kept in the read attribute and setup 2 values in read1, following
            // the setup number written below.
            string readProp = "read";
            if (!isSetup1) readProp = "read1";
            try
            {
                // Register 109 selects the parameter set being accessed. This must precede every
                // item.
                SetChangeingSetup(isSetup1 ? SetupN.Setup1 : SetupN.Setup2);
                foreach (XmlElement xitem in list)
                {
                    // Checked before each item and again before the value read, so cancelling
                    // stops the pass between register operations.
                    token.ThrowIfCancellationRequested();

                    try
                    {
                        XmlElement element = xitem;

                        #region resolve reference
                        // Replaces the whole element, so type, dec, reg, regidx, mul and the
                        // result attribute all come from the referenced item, and the value is
                        // stored there, not on the listing element.
                        var refAttr = element.GetAttribute("ref");
                        if (!string.IsNullOrEmpty(refAttr))
                        {
                            var node = element.OwnerDocument.SelectSingleNode($"//item[@number='{refAttr}']");
                            if (node != null)
                                element = (XmlElement)node;
                        }
                        #endregion

                        string type = element.GetAttribute("type");
                        // A dec that does not parse as 0 to 65535 throws a parse exception the
                        // per-item catch does not handle, so the whole pass ends through the
                        // general catch with false.
                        UInt16 addr = UInt16.Parse(element.GetAttribute("dec"));

                        #region eeprom region select
                        string region = element.GetAttribute("reg");
                        string regidx = element.GetAttribute("regidx");
                        // Both reg and regidx must be non-empty for the selector byte to be
                        // written before the read.
                        if (!string.IsNullOrEmpty(region) && !string.IsNullOrEmpty(regidx))
                        {
                            // UInt16.Parse binds the UInt16 WriteByte overload, so a failed region
                            // select throws and the item is never read from the wrong region.
                            WriteByte(UInt16.Parse(region), byte.Parse(regidx));
                        }
                        #endregion

                        token.ThrowIfCancellationRequested();

                        // Type names match case-insensitively; an unrecognised type reads nothing
                        // and leaves the result attribute as it was.
                        if (string.Compare(type, "uint8", true) == 0)
                        {
                            element.SetAttribute(readProp, ReadByte(addr).ToString());
                        }
                        else if (string.Compare(type, "uint16", true) == 0)
                        {
                            element.SetAttribute(readProp, ReadUInt16(addr).ToString());
                        }
                        else if (string.Compare(type, "uint32", true) == 0)
                        {
                            element.SetAttribute(readProp, ReadUInt32(addr).ToString());
                        }
                        else if (string.Compare(type, "int16", true) == 0)
                        {
                            element.SetAttribute(readProp, ReadInt16(addr).ToString());
                        }
                        else if (string.Compare(type, "int32", true) == 0)
                        {
                            element.SetAttribute(readProp, ReadInt32(addr).ToString());
                        }
                        // Scales the raw register value into the stored value: with mul="0.1", a
                        // raw 1234 becomes "123.4", written with invariant culture. mul must
                        // parse, or the pass ends with false.
                        double mul = Convert.ToDouble(element.GetAttribute("mul"), NumberFormatInfo.InvariantInfo);
                        // A mul of exactly 1 skips the round trip through double, so the raw
                        // integer text is kept unchanged.
                        if (mul != 1)
                        {
                            double value = Convert.ToDouble(element.GetAttribute(readProp), NumberFormatInfo.InvariantInfo);
                            value *= mul;
                            element.SetAttribute(readProp, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        }
                        // Counts only items that completed; an item skipped after a register-read
                        // error does not advance the count.
                        if (progress != null)
                            progress.Report(++numDone);
                    }
                    catch (RegisterReadingException ex_rdn)
                    {
                        // A register-read error affects only this item, and the loop continues
                        // with the next one.
                        MessageBox.Show(ex_rdn.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                return true;
            }
            catch (DeviceIsNotRespondingException ex_dnr)
            {
                // Reached when a no-response error is not handled inside the loop, for example
                // from the setup write before it; the pass then returns false.
                MessageBox.Show(ex_dnr.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (OperationCanceledException)
            {
                Uninit();
                // The new exception carries a fixed message and no token, and the driver has
                // already been disconnected.
                throw new OperationCanceledException("Процесс отменён!");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return false;
        }

        /// <summary>
        /// Runs the same steps as the cancellable pass but without token checks, so it cannot be
        /// stopped midway and never disconnects on its own.
        /// </summary>
        public bool ReadXmlData(XmlElement[] list, IProgress<int> progress, bool isSetup1)
        {
            int numDone = 0;
            string readProp = "read";
            if (!isSetup1) readProp = "read1";
            try
            {
                SetChangeingSetup(isSetup1 ? SetupN.Setup1 : SetupN.Setup2);
                foreach (XmlElement xitem in list)
                {
                    try
                    {
                        XmlElement element = xitem;

                        #region resolve reference
                        var refAttr = element.GetAttribute("ref");
                        if (!string.IsNullOrEmpty(refAttr))
                        {
                            var node = element.OwnerDocument.SelectSingleNode($"//item[@number='{refAttr}']");
                            if (node != null)
                                element = (XmlElement)node;
                        }
                        #endregion

                        string type = element.GetAttribute("type");
                        UInt16 addr = UInt16.Parse(element.GetAttribute("dec"));

                        #region eeprom region select
                        string region = element.GetAttribute("reg");
                        string regidx = element.GetAttribute("regidx");
                        if (!string.IsNullOrEmpty(region) && !string.IsNullOrEmpty(regidx))
                        {
                            WriteByte(UInt16.Parse(region), byte.Parse(regidx));
                        }
                        #endregion

                        if (string.Compare(type, "uint8", true) == 0)
                        {
                            element.SetAttribute(readProp, ReadByte(addr).ToString());
                        }
                        else if (string.Compare(type, "uint16", true) == 0)
                        {
                            element.SetAttribute(readProp, ReadUInt16(addr).ToString());
                        }
                        else if (string.Compare(type, "uint32", true) == 0)
                        {
                            element.SetAttribute(readProp, ReadUInt32(addr).ToString());
                        }
                        else if (string.Compare(type, "int16", true) == 0)
                        {
                            element.SetAttribute(readProp, ReadInt16(addr).ToString());
                        }
                        else if (string.Compare(type, "int32", true) == 0)
                        {
                            element.SetAttribute(readProp, ReadInt32(addr).ToString());

                        }
                        double mul = Convert.ToDouble(element.GetAttribute("mul"), NumberFormatInfo.InvariantInfo);

                        if (mul != 1)
						{
                            double value = Convert.ToDouble(element.GetAttribute(readProp), NumberFormatInfo.InvariantInfo);

                            value *= mul;
                            element.SetAttribute(readProp, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        }
                        if (progress != null)
                            progress.Report(++numDone);
                    }
                    catch (RegisterReadingException ex_rdn)
                    {
                        MessageBox.Show(ex_rdn.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                return true;
            }
            catch (DeviceIsNotRespondingException ex_dnr)
            {
                MessageBox.Show(ex_dnr.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return false;
        }

        /// <summary>
        /// This writer does not catch anything: exceptions propagate to the caller, which lets the
        /// XML passes' catches see them.
        /// </summary>
        public void WriteByte(UInt16 addr, byte value)
        {
            _modbusDriver.HoldingRegister.WriteByte(System.Convert.ToByte(slaveAddress), addr, value);
        }

        /// <summary>
        /// The multi-byte writers pass through to the driver, which decides how many registers each
        /// value spans.
        /// </summary>
        public void WriteUInt16(UInt16 addr, UInt16 value)
        {
            _modbusDriver.HoldingRegister.WriteUInt16(System.Convert.ToByte(slaveAddress), addr, value);
        }

        public void WriteUInt32(UInt16 addr, UInt32 value)
        {
            _modbusDriver.HoldingRegister.WriteUInt32(System.Convert.ToByte(slaveAddress), addr, value);
        }

        public void WriteInt16(UInt16 addr, Int16 value)
        {
            _modbusDriver.HoldingRegister.WriteInt16(System.Convert.ToByte(slaveAddress), addr, value);
        }

        public void WriteInt32(UInt16 addr, Int32 value)
        {
            _modbusDriver.HoldingRegister.WriteInt32(System.Convert.ToByte(slaveAddress), addr, value);
        }


        /// <summary>
        /// Matches StepPB's signature so the call can re-enter itself on the control's thread.
        /// </summary>
        private delegate void StepDelegate(System.Windows.Forms.ProgressBar control);

        /// <summary>
        /// Invoke blocks until PerformStep has run on the control's thread; a call already on that
        /// thread steps directly.
        /// </summary>
        public void StepPB(System.Windows.Forms.ProgressBar control)
        {
            if (control.InvokeRequired) control.Invoke(new StepDelegate(StepPB), new object[] { control });
            else control.PerformStep();
        }

        /// <summary>
        /// Delegates to the cancellable write pass with no progress reporting.
        /// </summary>
        public bool WriteXmlData(XmlElement[] list, CancellationToken token, bool isSetup1 = true)
        {
            return WriteXmlData(list, null, isSetup1, token);
        }

        /// <summary>
        /// The null binds to the IProgress overload, so this write pass has no cancellation checks.
        /// </summary>
        public bool WriteXmlData(XmlElement[] list, bool isSetup1 = true)
        {
            return WriteXmlData(list, null, isSetup1);
        }

        /// <summary>
        /// Works as the cancellable read pass in reverse: it takes the stored value from read or
        /// read1, undoes the mul scaling and writes the result with the item's type. Its true,
        /// false and cancellation outcomes are the same as the read pass.
        /// </summary>
        public bool WriteXmlData(XmlElement[] list, IProgress<int> progress, bool isSetup1, CancellationToken token)
        {
            int numDone = 0;
            string readProp = "read";
            if (!isSetup1) readProp = "read1";
            try
            {
                SetChangeingSetup(isSetup1 ? SetupN.Setup1 : SetupN.Setup2);
                foreach (XmlElement xitem in list)
                {
                    token.ThrowIfCancellationRequested();

                    try
                    {
                        XmlElement element = xitem;


                        #region modify check
                        // Checked on the listing element before ref is resolved, so a referencing
                        // element can be skipped even when the item it points to is writable;
                        // skipped items report no progress.
                        if (element.GetAttribute("modify") == "НЕТ")
                            continue;
                        #endregion

                        #region resolve reference
                        var refAttr = element.GetAttribute("ref");

                        if (!string.IsNullOrEmpty(refAttr))
                        {
                            var node = element.OwnerDocument.SelectSingleNode($"//item[@number='{refAttr}']");
                            if (node != null)
                                element = (XmlElement)node;
                        }
                        #endregion


                        string type = element.GetAttribute("type");
                        UInt16 addr = UInt16.Parse(element.GetAttribute("dec"));

                        double value = 0;
                        // An item whose stored value does not parse as a float is not written and
                        // gets no selector byte, but it still counts toward progress.
                        if (double.TryParse(element.GetAttribute(readProp), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out value))
                        {
                            // Reverses the read scaling: a stored "123.4" with mul="0.1" gives
                            // about 1233.9999, which the Convert.To* calls below round to the
                            // nearest integer, 1234.
                            double mul = Convert.ToDouble(element.GetAttribute("mul"), NumberFormatInfo.InvariantInfo);
                            if (mul != 1) value /= mul;

                            #region eeprom region select
                            string region = element.GetAttribute("reg");
                            string regidx = element.GetAttribute("regidx");
                            if (!string.IsNullOrEmpty(region) && !string.IsNullOrEmpty(regidx))
                            {
                                WriteByte(UInt16.Parse(region), byte.Parse(regidx));
                            }
                            #endregion

                            token.ThrowIfCancellationRequested();

                            // Convert.To* rounds halves to even and throws OverflowException for
                            // values outside the target type, such as -1 for uint16; that
                            // exception escapes the per-item catch and ends the pass with false.
                            if (string.Compare(type, "uint8", true) == 0)
                            {
                                WriteByte(addr, Convert.ToByte(value));
                            }
                            else if (string.Compare(type, "uint16", true) == 0)
                            {
                                WriteUInt16(addr, Convert.ToUInt16(value));
                            }
                            else if (string.Compare(type, "uint32", true) == 0)
                            {
                                WriteUInt32(addr, Convert.ToUInt32(value));
                            }
                            else if (string.Compare(type, "int16", true) == 0)
                            {
                                WriteInt16(addr, Convert.ToInt16(value));
                            }
                            else if (string.Compare(type, "int32", true) == 0)
                            {
                                WriteInt32(addr, Convert.ToInt32(value));
                            }
                        }
                        if (progress != null)
                            progress.Report(++numDone);
                    }
                    catch (RegisterWritingException ex_rdn)
                    {
                        // A register-write error skips this item's progress report and moves on to
                        // the next item.
                        MessageBox.Show(ex_rdn.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                return true;
            }
            catch (DeviceIsNotRespondingException ex_dnr)
            {
                MessageBox.Show(ex_dnr.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (OperationCanceledException)
            {
                // Disconnects before rethrowing, as the read pass does, so Init is needed before
                // the next call.
                Uninit();
                throw new OperationCanceledException("Процесс отменён!");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return false;
        }

        /// <summary>
        /// Runs the same steps as the cancellable write pass without token checks or the
        /// disconnect-on-cancel handling.
        /// </summary>
        public bool WriteXmlData(XmlElement[] list, IProgress<int> progress, bool isSetup1)
        {
            int numDone = 0;
            string readProp = "read";
            if (!isSetup1) readProp = "read1";
            try
            {
                SetChangeingSetup(isSetup1 ? SetupN.Setup1 : SetupN.Setup2);
                foreach (XmlElement xitem in list)
                {
                    try
                    {
                        XmlElement element = xitem;


                        #region modify check
                        if (element.GetAttribute("modify") == "НЕТ")
                            continue;
                        #endregion

                        #region resolve reference
                        var refAttr = element.GetAttribute("ref");

                        if (!string.IsNullOrEmpty(refAttr))
                        {
                            var node = element.OwnerDocument.SelectSingleNode($"//item[@number='{refAttr}']");
                            if (node != null)
                                element = (XmlElement)node;
                        }
                        #endregion

                        string type = element.GetAttribute("type");
                        UInt16 addr = UInt16.Parse(element.GetAttribute("dec"));

                        double value = 0;
                        if (double.TryParse(element.GetAttribute(readProp), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out value))
                        {
                            double mul = Convert.ToDouble(element.GetAttribute("mul"), NumberFormatInfo.InvariantInfo);
                            if (mul != 1) value /= mul;

                            #region eeprom region select
                            string region = element.GetAttribute("reg");
                            string regidx = element.GetAttribute("regidx");
                            if (!string.IsNullOrEmpty(region) && !string.IsNullOrEmpty(regidx))
                            {
                                WriteByte(UInt16.Parse(region), byte.Parse(regidx));
                            }
                            #endregion

                            if (string.Compare(type, "uint8", true) == 0)
                            {
                                WriteByte(addr, Convert.ToByte(value));
                            }
                            else if (string.Compare(type, "uint16", true) == 0)
                            {
                                WriteUInt16(addr, Convert.ToUInt16(value));
                            }
                            else if (string.Compare(type, "uint32", true) == 0)
                            {
                                WriteUInt32(addr, Convert.ToUInt32(value));
                            }
                            else if (string.Compare(type, "int16", true) == 0)
                            {
                                WriteInt16(addr, Convert.ToInt16(value));
                            }
                            else if (string.Compare(type, "int32", true) == 0)
                            {
                                WriteInt32(addr, Convert.ToInt32(value));
                            }
                        }
                        if (progress != null)
                            progress.Report(++numDone);
                    }
                    catch (RegisterWritingException ex_rdn)
                    {
                        MessageBox.Show(ex_rdn.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                return true;
            }
            catch (DeviceIsNotRespondingException ex_dnr)
            {
                MessageBox.Show(ex_dnr.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return false;
        }

        /// <summary>
        /// Accepts any integer, not only SetupN values, and writes it as a signed 32-bit value
        /// through WriteInt32, so failures propagate to the caller.
        /// </summary>
        public void SetChangeingSetup(int number)
        {
            WriteInt32(109, number);
        }

        /// <summary>
        /// Casts the enum, so SetupN.Setup2 writes 2.
        /// </summary>
        public void SetChangeingSetup(SetupN number)
        {
            WriteInt32(109, (int)number);
        }

        /// <summary>
        /// Reads the unsigned 16-bit value at 99 and widens it to int, so the result always falls
        /// in 0 to 65535.
        /// </summary>
        public int GetActiveSetup()
        {
            return ReadUInt16(99);
        }
    }
}
