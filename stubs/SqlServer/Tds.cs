// Part of the SQL Server stand-in: TDS token writing (results, errors, environment changes)
// and reading of typed values (RPC parameters, bulk-load rows).
using System.Globalization;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStub
{
    internal sealed class Column
    {
        public string Name { get; }
        public string Type { get; }
        public Column(string name, string type) { Name = name; Type = type; }
        public bool IsText => Type.Contains("CHAR") || Type.Contains("TEXT");
        public int Scale
        {
            get
            {
                var m = Regex.Match(Type, @"\(\s*\d+\s*,\s*(\d+)\s*\)");
                return m.Success ? int.Parse(m.Groups[1].Value) : Type.Contains("MONEY") ? 4 : 0;
            }
        }

        /// <summary>TDS type of the column: nvarchar, bit, int1/2/4/8, decimal, float, datetime or varbinary</summary>
        public string Kind =>
            IsText ? "nvarchar" :
            Type.StartsWith("BIT") ? "bit" :
            Type.StartsWith("TINYINT") ? "int1" :
            Type.StartsWith("SMALLINT") ? "int2" :
            Type.StartsWith("BIGINT") ? "int8" :
            Type.StartsWith("INT") ? "int4" :
            Type.StartsWith("DECIMAL") || Type.StartsWith("NUMERIC") || Type.Contains("MONEY") ? "decimal" :
            Type.StartsWith("FLOAT") || Type.StartsWith("REAL") || Type.StartsWith("DOUBLE") ? "float" :
            Type.Contains("DATE") ? "datetime" :
            Type.Contains("BINARY") || Type.Contains("BLOB") ? "varbinary" : "nvarchar";
    }

    internal sealed class TdsWriter
    {
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly DateTime BaseDate = new DateTime(1900, 1, 1);
        private readonly MemoryStream _buffer = new MemoryStream();

        public byte[] ToArray() => _buffer.ToArray();
        public void Byte(byte value) => _buffer.WriteByte(value);
        public void Bytes(byte[] value) => _buffer.Write(value);
        public void UShort(ushort value) => Bytes(BitConverter.GetBytes(value));
        public void Int(int value) => Bytes(BitConverter.GetBytes(value));
        public void Long(long value) => Bytes(BitConverter.GetBytes(value));

        public void BVarChar(string value)
        {
            Byte((byte)value.Length);
            Bytes(Encoding.Unicode.GetBytes(value));
        }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            Byte(0xE3);
            UShort((ushort)(3 + (newValue.Length + oldValue.Length) * 2));
            Byte(type);
            BVarChar(newValue);
            BVarChar(oldValue);
        }

        public void Done(byte token, ushort status, long count)
        {
            Byte(token);
            UShort(status);
            UShort(0xC1);
            Long(count);
        }

        public void Error(string message, byte doneToken)
        {
            // The server name in errors is fixed, unlike SQL Server, which reports its own name.
            var server = "StarterSqlStub";
            Byte(0xAA);
            UShort((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4));
            // Every error is sent as number 50000, state 1 and severity 16, whatever failed, while
            // SQL Server sends the real error number and severity.
            Int(50000); Byte(1); Byte(16);
            UShort((ushort)message.Length); Bytes(Encoding.Unicode.GetBytes(message));
            BVarChar(server); BVarChar("");
            Int(1);
            Done(doneToken, 0x02, 0);
        }

        public void Result(Column[] columns, List<object[]> rows, byte doneToken)
        {
            Byte(0x81);
            UShort((ushort)columns.Length);
            foreach (var column in columns)
            {
                Int(0);
                UShort(0x0009);
                switch (column.Kind)
                {
                    case "nvarchar": Byte(0xE7); UShort(8000); Bytes(Collation); break;
                    case "bit": Byte(0x68); Byte(1); break;
                    case "int1": Byte(0x26); Byte(1); break;
                    case "int2": Byte(0x26); Byte(2); break;
                    case "int4": Byte(0x26); Byte(4); break;
                    case "int8": Byte(0x26); Byte(8); break;
                    case "decimal": Byte(0x6A); Byte(17); Byte(38); Byte((byte)column.Scale); break;
                    case "float": Byte(0x6D); Byte(8); break;
                    case "datetime": Byte(0x6F); Byte(8); break;
                    default: Byte(0xA5); UShort(8000); break;
                }
                BVarChar(column.Name);
            }
            foreach (var row in rows)
            {
                Byte(0xD1);
                for (var i = 0; i < columns.Length; i++) Value(columns[i], row[i]);
            }
            Done(doneToken, 0x11, rows.Count);
        }

        private void Value(Column column, object value)
        {
            var isNull = value == null || value == DBNull.Value;
            var inv = CultureInfo.InvariantCulture;
            switch (column.Kind)
            {
                case "nvarchar":
                    if (isNull) { UShort(0xFFFF); return; }
                    var text = Convert.ToString(value, inv);
                    // Text longer than 4000 characters is cut to 4000 here, where SQL Server would
                    // return the full stored value.
                    if (text.Length > 4000) text = text.Substring(0, 4000);
                    UShort((ushort)(text.Length * 2)); Bytes(Encoding.Unicode.GetBytes(text));
                    return;
                case "varbinary":
                    if (isNull) { UShort(0xFFFF); return; }
                    var bytes = (byte[])value;
                    UShort((ushort)bytes.Length); Bytes(bytes);
                    return;
            }
            if (isNull) { Byte(0); return; }
            switch (column.Kind)
            {
                case "bit": Byte(1); Byte((byte)(Convert.ToInt64(value, inv) != 0 ? 1 : 0)); break;
                case "int1": Byte(1); Byte((byte)Convert.ToInt64(value, inv)); break;
                case "int2": Byte(2); Bytes(BitConverter.GetBytes((short)Convert.ToInt64(value, inv))); break;
                case "int4": Byte(4); Int((int)Convert.ToInt64(value, inv)); break;
                case "int8": Byte(8); Long(Convert.ToInt64(value, inv)); break;
                // Floats are rounded to 8 decimal places before sending, so results can differ
                // from SQL Server, which returns the stored double as is.
                case "float": Byte(8); Bytes(BitConverter.GetBytes(Math.Round(Convert.ToDouble(value, inv), 8))); break;
                case "decimal":
                    var number = Math.Round(Convert.ToDecimal(value, inv), column.Scale);
                    var magnitude = new BigInteger(Math.Abs(number) * (decimal)Math.Pow(10, column.Scale));
                    var data = new byte[16];
                    magnitude.ToByteArray().Take(16).ToArray().CopyTo(data, 0);
                    Byte(17); Byte((byte)(number < 0 ? 0 : 1)); Bytes(data);
                    break;
                case "datetime":
                    var date = value is string s ? DateTime.Parse(s, inv) : Convert.ToDateTime(value, inv);
                    Byte(8);
                    Int((date.Date - BaseDate).Days);
                    Int((int)Math.Round(date.TimeOfDay.TotalMilliseconds * 0.3));
                    break;
            }
        }
    }

    internal struct TdsType
    {
        public byte Code;
        public int MaxLength;
        public byte Scale;
        public bool IsPlp;
    }

    internal sealed class TdsReader
    {
        private readonly byte[] _data;
        private int _pos;

        public TdsReader(byte[] data, int position) { _data = data; _pos = position; }

        public bool End => _pos >= _data.Length;
        public byte Peek() => _data[_pos];
        public byte Byte() => _data[_pos++];
        public ushort UShort() { var v = BitConverter.ToUInt16(_data, _pos); _pos += 2; return v; }
        public int Int() { var v = BitConverter.ToInt32(_data, _pos); _pos += 4; return v; }
        public byte[] Bytes(int count) { var v = new byte[count]; Array.Copy(_data, _pos, v, 0, count); _pos += count; return v; }
        public string Unicode(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));

        private static int FixedLength(byte code) => code switch
        {
            0x1F => 0, 0x30 or 0x32 => 1, 0x34 => 2, 0x38 or 0x3A or 0x3B or 0x7A => 4, 0x3C or 0x3D or 0x3E or 0x7F => 8, _ => -1
        };

        public TdsType TypeInfo()
        {
            var type = new TdsType { Code = Byte() };
            switch (type.Code)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24: type.MaxLength = Byte(); break;
                case 0x6A: case 0x6C: type.MaxLength = Byte(); Byte(); type.Scale = Byte(); break;
                case 0x28: break;
                case 0x29: case 0x2A: case 0x2B: type.Scale = Byte(); break;
                case 0xA7: case 0xAF: case 0xE7: case 0xEF: type.MaxLength = UShort(); Bytes(5); type.IsPlp = type.MaxLength == 0xFFFF; break;
                case 0xA5: case 0xAD: type.MaxLength = UShort(); type.IsPlp = type.MaxLength == 0xFFFF; break;
                case 0x23: case 0x63: type.MaxLength = Int(); Bytes(5); break;
                case 0x22: type.MaxLength = Int(); break;
                default:
                    type.MaxLength = FixedLength(type.Code);
                    if (type.MaxLength < 0) throw new InvalidOperationException($"TDS type 0x{type.Code:X2} not supported by the stand-in.");
                    break;
            }
            return type;
        }

        public object Value(TdsType type)
        {
            byte[] data;
            var code = type.Code;
            if (FixedLength(code) >= 0) data = Bytes(FixedLength(code));
            else if (code is 0xA7 or 0xAF or 0xE7 or 0xEF or 0xA5 or 0xAD)
            {
                if (type.IsPlp) { data = Plp(); if (data == null) return null; }
                else { var length = UShort(); if (length == 0xFFFF) return null; data = Bytes(length); }
            }
            else if (code is 0x23 or 0x63 or 0x22)
            {
                var pointer = Byte();
                if (pointer == 0) return null;
                Bytes(pointer + 8);
                data = Bytes(Int());
            }
            else { var length = Byte(); if (length == 0) return null; data = Bytes(length); }

            switch (code)
            {
                case 0x30: case 0x34: case 0x38: case 0x7F: case 0x26:
                    return data.Length switch { 1 => (long)data[0], 2 => BitConverter.ToInt16(data), 4 => BitConverter.ToInt32(data), _ => BitConverter.ToInt64(data) };
                case 0x32: case 0x68: return data[0] != 0 ? 1L : 0L;
                case 0x3B: case 0x3E: case 0x6D: return data.Length == 4 ? BitConverter.ToSingle(data) : BitConverter.ToDouble(data);
                case 0x3C: case 0x7A: case 0x6E:
                    return data.Length == 4 ? BitConverter.ToInt32(data) / 10000.0 : (((long)BitConverter.ToInt32(data) << 32) | BitConverter.ToUInt32(data, 4)) / 10000.0;
                case 0x6A: case 0x6C:
                    var magnitude = (decimal)new BigInteger(data.Skip(1).ToArray(), isUnsigned: true) / (decimal)Math.Pow(10, type.Scale);
                    // Decimal parameters are turned into double, so digits beyond double precision
                    // are lost, unlike SQL Server, which keeps the exact decimal.
                    return (double)(data[0] == 0 ? -magnitude : magnitude);
                case 0x3D: case 0x3A: case 0x6F:
                    var date = data.Length == 4
                        ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(data)).AddMinutes(BitConverter.ToUInt16(data, 2))
                        : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(data)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(data, 4) / 0.3));
                    return Text(date);
                case 0x28: case 0x2A:
                    var days = data[^3] | (data[^2] << 8) | (data[^1] << 16);
                    long time = 0;
                    for (var i = data.Length - 4; i >= 0; i--) time = (time << 8) | data[i];
                    return Text(new DateTime(1, 1, 1).AddDays(days).AddTicks(time * (long)Math.Pow(10, 7 - type.Scale)));
                case 0xA7: case 0xAF: case 0x23: return Encoding.Latin1.GetString(data);
                case 0xE7: case 0xEF: case 0x63: return Encoding.Unicode.GetString(data);
                case 0x24: return new Guid(data).ToString();
                default: return data;
            }
        }

        private static string Text(DateTime date) => date.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

        private byte[] Plp()
        {
            var total = BitConverter.ToUInt64(_data, _pos);
            _pos += 8;
            if (total == ulong.MaxValue) return null;
            var result = new MemoryStream();
            int chunk;
            while ((chunk = Int()) > 0) result.Write(Bytes(chunk));
            return result.ToArray();
        }
    }
}
