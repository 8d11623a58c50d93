using UnityEngine;
using System.Security.Cryptography;

//封装一些通用的函数
public class MyUtility
{
    //ini文件扩展名
    public const string PACK_TEXT_DECODE_EXTENSION = ".ini";
    //pack文件扩展名
    public const string PACK_FILE_EXTENSION = ".pack";
    //版本文件名字
    public const string PACK_FILE_NAME_VERSION_FILE = "/version";

    //临时目录
    public const string PACK_FILE_NAME_TEMP = "temp";
    //下载临时目录
    public const string PACK_FILE_NAME_DOWNLOAD_TEMP = "download.temp";
}
