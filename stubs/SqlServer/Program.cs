// Stand-in for Microsoft SQL Server, there to run TmWGBA here: a small TDS server on 127.0.0.1
// that hands each statement to PostgreSQL through Npgsql. It answers only what System.Data.SqlClient
// sends for this library. Arguments: the port, then the PostgreSQL connection string.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Npgsql;

TcpListener myListener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
myListener.Start();
while (true)
{
    TcpClient myClient = myListener.AcceptTcpClient();
    new Thread(() => Serve(myClient, args[1])).Start();
}

static void Serve(TcpClient parClient, string parPgConnString)
{
    try
    {
        using NetworkStream myStream = parClient.GetStream();
        using NpgsqlConnection myPg = new NpgsqlConnection(parPgConnString);
        myPg.Open();
        NpgsqlTransaction myTran = null;
        byte[] myMsg;
        while ((myMsg = ReadMessage(myStream, out byte myType)) != null)
        {
            BinaryReader myIn = new BinaryReader(new MemoryStream(myMsg));
            MemoryStream myBuf = new MemoryStream();
            BinaryWriter myOut = new BinaryWriter(myBuf);
            if (myType == 18)
            {
                // PRELOGIN: VERSION, and ENCRYPTION = not supported
                myOut.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 15, 0, 0, 0, 0, 0, 2 });
            }
            else if (myType == 16)
            {
                // LOGIN7: the SQL collation, LOGINACK for TDS 7.4 from "stub", DONE
                myOut.Write(new byte[] { 0xE3, 8, 0, 7, 5, 9, 4, 0xD0, 0, 0x34, 0, 0xAD, 18, 0, 1, 0x74, 0, 0, 4
                    , 4, (byte)'s', 0, (byte)'t', 0, (byte)'u', 0, (byte)'b', 0, 15, 0, 0, 0 });
                // The login is acknowledged without reading the user or password, unlike SQL
                // Server, which checks them.
                WriteDone(myOut, 0, 0);
            }
            else if (myType == 14)
            {
                // Transaction manager: 5 begin, 7 commit, 8 rollback; ENVCHANGE 8, 9 or 10
                myIn.ReadBytes(myIn.ReadInt32() - 4);
                int myRequest = myIn.ReadUInt16();
                if (myRequest == 5)
                {
                    myTran = myPg.BeginTransaction();
                    myOut.Write(new byte[] { 0xE3, 11, 0, 8, 8, 1, 0, 0, 0, 0, 0, 0, 0, 0 });
                }
                else
                {
                    if (myRequest == 7)
                    {
                        myTran.Commit();
                    }
                    else
                    {
                        myTran.Rollback();
                    }
                    myOut.Write(new byte[] { 0xE3, 11, 0, (byte)(myRequest == 7 ? 9 : 10), 0, 8, 1, 0, 0, 0, 0, 0, 0, 0 });
                }
                WriteDone(myOut, 0, 0);
            }
            else
            {
                try
                {
                    RunQuery(myPg, myType, myIn, myOut);
                }
                catch (PostgresException err)
                {
                    myBuf.SetLength(0);
                    // Any PostgreSQL failure comes back as error 50000 with PostgreSQL's message
                    // text, unlike SQL Server, whose errors carry their own numbers.
                    WriteError(myOut, 50000, err.MessageText);
                }
            }
            WriteMessage(myStream, myBuf.ToArray());
        }
    }
    catch (Exception err)
    {
        Console.Error.WriteLine(err.Message);
    }
}

// SQL batch (1) or RPC sp_executesql (3), answered with COLMETADATA, ROW tokens and DONE
static void RunQuery(NpgsqlConnection parPg, byte parType, BinaryReader parIn, BinaryWriter parOut)
{
    parIn.ReadBytes(parIn.ReadInt32() - 4);
    Stream myIn = parIn.BaseStream;
    List<object> myValues = new List<object>();
    NpgsqlCommand myCmd = new NpgsqlCommand("", parPg);
    if (parType == 1)
    {
        myValues.Add(Encoding.Unicode.GetString(parIn.ReadBytes((int)(myIn.Length - myIn.Position))));
    }
    else
    {
        // the procedure id and option flags, then the statement, its declarations and the named parameters
        parIn.ReadBytes(parIn.ReadUInt16() == 0xFFFF ? 4 : 2);
        while (myIn.Position < myIn.Length)
        {
            string myName = Encoding.Unicode.GetString(parIn.ReadBytes(2 * parIn.ReadByte()));
            if ((parIn.ReadByte() & 2) != 0)
            {
                WriteError(parOut, 8178, "The parameterized query '(" + myValues[1] + ")' expects the parameter '"
                    + myName + "', which was not supplied.");
                return;
            }
            myValues.Add(ReadValue(parIn));
            if (myValues.Count > 2)
            {
                myCmd.Parameters.AddWithValue(myName, myValues[^1]);
            }
        }
    }

    myCmd.CommandText = ToPostgreSql((string)myValues[0]);
    using NpgsqlDataReader myReader = myCmd.ExecuteReader();
    int myCount = myReader.FieldCount;
    parOut.Write((byte)0x81);
    parOut.Write((ushort)myCount);
    for (int i = 0; i < myCount; i++)
    {
        // int as INTN, everything else as NVARCHAR(4000) text
        parOut.Write(0);
        parOut.Write((ushort)1);
        // Only int columns keep their type. Every other column, decimals and dates included, goes
        // out as NVARCHAR(4000) text, unlike SQL Server, which describes each column with its own
        // type.
        parOut.Write(myReader.GetFieldType(i) == typeof(int) ? new byte[] { 0x26, 4 } : new byte[] { 0xE7, 0x40, 0x1F, 9, 4, 0xD0, 0, 0x34 });
        parOut.Write((byte)myReader.GetName(i).Length);
        parOut.Write(Encoding.Unicode.GetBytes(myReader.GetName(i)));
    }
    long myRows = 0;
    for (; myReader.Read(); myRows++)
    {
        parOut.Write((byte)0xD1);
        for (int i = 0; i < myCount; i++)
        {
            object myValue = myReader.GetValue(i);
            if (myValue is int)
            {
                parOut.Write((byte)4);
                parOut.Write((int)myValue);
            }
            else if (myValue == DBNull.Value)
            {
                parOut.Write(myReader.GetFieldType(i) == typeof(int) ? new byte[] { 0 } : new byte[] { 0xFF, 0xFF });
            }
            else
            {
                // Non-int values reach the client as invariant-culture strings, so a decimal 250
                // arrives as the text "250", not as a SQL decimal.
                byte[] myText = Encoding.Unicode.GetBytes(Convert.ToString(myValue, CultureInfo.InvariantCulture));
                parOut.Write((ushort)myText.Length);
                parOut.Write(myText);
            }
        }
    }
    WriteDone(parOut, 0x10, myRows);
}

// An INTN int or else NVARCHAR parameter value, never null here; nvarchar(max) comes in chunks, ended by an empty one
static object ReadValue(BinaryReader parIn)
{
    byte myType = parIn.ReadByte();
    if (myType == 0x26)
    {
        parIn.ReadBytes(2);
        return parIn.ReadInt32();
    }
    int myMax = parIn.ReadUInt16();
    parIn.ReadBytes(5);
    if (myMax != 0xFFFF)
    {
        return Encoding.Unicode.GetString(parIn.ReadBytes(parIn.ReadUInt16()));
    }
    parIn.ReadUInt64();
    MemoryStream myText = new MemoryStream();
    for (int myChunk = parIn.ReadInt32(); myChunk > 0; myChunk = parIn.ReadInt32())
    {
        myText.Write(parIn.ReadBytes(myChunk));
    }
    return Encoding.Unicode.GetString(myText.ToArray());
}

// Only the rewrites that the project's statements need
static string ToPostgreSql(string parSql)
{
    string mySql = Regex.Replace(parSql, @"convert\(varchar,\s*([^)]*)\)", "CAST($1 AS varchar)", RegexOptions.IgnoreCase);
    mySql = mySql.Replace("+", "||");
    mySql = Regex.Replace(mySql, @"\bIsNull\(", "coalesce(", RegexOptions.IgnoreCase);
    mySql = Regex.Replace(mySql, @"\blen\(", "length(", RegexOptions.IgnoreCase);
    mySql = Regex.Replace(mySql, @"\bYEAR\(", "date_part('year', ", RegexOptions.IgnoreCase);
    int myAt;
    while ((myAt = mySql.IndexOf("TOP 1 ", StringComparison.OrdinalIgnoreCase)) >= 0)
    {
        // LIMIT 1 before the closing parenthesis of that subquery
        mySql = mySql.Remove(myAt, 6);
        for (int myDepth = 0; myDepth >= 0; myAt++)
        {
            myDepth += mySql[myAt] == '(' ? 1 : mySql[myAt] == ')' ? -1 : 0;
        }
        mySql = mySql.Insert(myAt - 1, " LIMIT 1");
    }
    return mySql;
}

static void WriteDone(BinaryWriter parOut, ushort parStatus, long parRows)
{
    parOut.Write((byte)0xFD);
    parOut.Write(parStatus);
    parOut.Write((ushort)0xC1);
    parOut.Write(parRows);
}

// An ERROR token of class 16, then DONE with the error bit
static void WriteError(BinaryWriter parOut, int parNumber, string parText)
{
    parOut.Write((byte)0xAA);
    parOut.Write((ushort)(14 + 2 * parText.Length));
    parOut.Write(parNumber);
    parOut.Write(new byte[] { 1, 16 });
    parOut.Write((ushort)parText.Length);
    parOut.Write(Encoding.Unicode.GetBytes(parText));
    parOut.Write(new byte[] { 0, 0, 1, 0, 0, 0 });
    WriteDone(parOut, 2, 0);
}

static byte[] ReadMessage(NetworkStream parStream, out byte parType)
{
    MemoryStream myMsg = new MemoryStream();
    byte[] myHead = new byte[8];
    parType = 0;
    do
    {
        if (parStream.ReadAtLeast(myHead, 8, false) < 8)
        {
            return null;
        }
        parType = myHead[0];
        byte[] myBody = new byte[(myHead[2] << 8 | myHead[3]) - 8];
        parStream.ReadExactly(myBody);
        myMsg.Write(myBody);
    }
    while ((myHead[1] & 1) == 0);
    return myMsg.ToArray();
}

// Tabular result packets of at most 4096 bytes, the last with the end-of-message bit
static void WriteMessage(NetworkStream parStream, byte[] parMsg)
{
    int myAt = 0;
    byte myId = 1;
    do
    {
        int myLen = Math.Min(4088, parMsg.Length - myAt);
        byte myLast = (byte)(myAt + myLen == parMsg.Length ? 1 : 0);
        parStream.Write(new byte[] { 4, myLast, (byte)((myLen + 8) >> 8), (byte)(myLen + 8), 0, 0, myId++, 0 });
        parStream.Write(parMsg, myAt, myLen);
        myAt += myLen;
    }
    while (myAt < parMsg.Length);
}
