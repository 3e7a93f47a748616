/*
 * Builds the parts of a signed HTTP request: method and content-type strings, a form-encoded query
 * from key/value pairs, the request path under the configured API version, and an HMAC-SHA1
 * signature over the method, path, POST query and three headers. Encode percent-encodes text as
 * UTF-8, and BuildQuery applies it to values only.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;

public static class HttpUtility
{
  /// <summary>
  /// Characters copied through as they are; space is handled separately as '+', and everything else
  /// becomes percent escapes.
  /// </summary>
  static HashSet<char> safeChars = new HashSet<char>("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789_.-");
  /// <summary>
  /// Shared by every ApiURL call and emptied at the start of each, so earlier text is dropped;
  /// ToString returns a separate string.
  /// </summary>
  static StringBuilder urlBuilder = new StringBuilder(16000);

  public static string GetMethodName(HttpVerb verb)
  {
    // Every verb other than Get maps to POST.
    return verb == HttpVerb.Get ? "GET" : "POST";
  }

  public static string ContentTypeToWeb(HttpContentType content)
  {
    if (content == HttpContentType.Form)
    {
      return "application/x-www-form-urlencoded";
    }
    else if (content == HttpContentType.Json)
    {
      return "application/json";
    }
    else if (content == HttpContentType.Binary)
    {
      return "application/octet-stream";
    }
    // Any other content type, Text included, maps to plain/text, which WebToContentType maps back
    // to Text.
    return "plain/text";
  }

  public static HttpContentType WebToContentType(string content)
  {
    if (content == "application/x-www-form-urlencoded")
    {
      return HttpContentType.Form;
    }
    else if (content == "application/json")
    {
      return HttpContentType.Json;
    }
    else if (content == "plain/text")
    {
      return HttpContentType.Text;
    }
    // Unrecognised strings, and null, fall back to Binary.
    return HttpContentType.Binary;
  }

  /// <summary>
  /// Keys are appended as given and only values are encoded; the trailing '&amp;' is removed, so
  /// {a: "x y", b: "1"} gives a=x+y&amp;b=1 in the dictionary's enumeration order. An empty
  /// dictionary gives an empty string.
  /// </summary>
  public static string BuildQuery(IDictionary<string, string> dict)
  {
    if (dict.Count > 0)
    {
      System.Text.StringBuilder builder = new System.Text.StringBuilder(1 << 13);
      foreach (var item in dict)
      {
        builder.Append(item.Key);
        builder.Append('=');
        string val = Encode(item.Value);
        builder.Append(val);
        builder.Append('&');
      }
      builder.Remove(builder.Length - 1, 1);
      return builder.ToString();
    }
    else
    {
      return string.Empty;
    }
  }

  public static string Encode(string value)
  {
    if (value == null)
      return string.Empty;

    StringBuilder result = new StringBuilder();

    for (int n = 0; n < value.Length; n++)
    {
      var symbol = value[n];
      // Encodes the text as UTF-8 bytes, a surrogate pair as one four-byte code point. For example,
      // 'é' (233) becomes %C3%A9, and a code unit at or above 2047 takes three bytes.
      int i = symbol;
      // Space becomes '+', the form-encoding convention, rather than %20.
      if (i == 32)
      {
        result.Append('+');
      }
      else if (safeChars.Contains(symbol))
      {
        result.Append(symbol);
      }
      else if (i <= 127)
      {
        result.AppendFormat("%{0:X2}", i);
      }
      else if (i < 2047)
      {
        result.AppendFormat("%{0:X2}", 192 | i >> 6);
        result.AppendFormat("%{0:X2}", 128 | i & 63);
      }
      else if (char.IsHighSurrogate(symbol) && n + 1 < value.Length && char.IsLowSurrogate(value[n + 1]))
      {
        // For U+1F600 the pair gives cp = 128512, written as %F0%9F%98%80.
        int cp = char.ConvertToUtf32(symbol, value[n + 1]);
        n++;
        result.AppendFormat("%{0:X2}", 240 | cp >> 18);
        result.AppendFormat("%{0:X2}", 128 | cp >> 12 & 63);
        result.AppendFormat("%{0:X2}", 128 | cp >> 6 & 63);
        result.AppendFormat("%{0:X2}", 128 | cp & 63);
      }
      else
      {
        // A lone surrogate without its partner also lands here and is written as three bytes.
        result.AppendFormat("%{0:X2}", 224 | i >> 12);
        result.AppendFormat("%{0:X2}", 128 | i >> 6 & 63);
        result.AppendFormat("%{0:X2}", 128 | i & 63);
      }
    }
    return result.ToString();
  }

  /// <summary>
  /// Concatenates a fixed prefix, the method name, the relative URL, the query only for POST, and
  /// the X-Version, X-Date and X-Platform headers, in that order. HMAC-SHA1 is keyed with the ASCII
  /// bytes of the configured MAC_KEY, and the 20-byte digest is returned as hex through HexEncoder;
  /// any change to the parts or their order changes the signature.
  /// </summary>
  public static string BuildSignature(HttpCommand request, string query)
  {
    StringBuilder baseStr = new StringBuilder(32000);
    baseStr.Length = 0;
    baseStr.Append("xignopfx");

    baseStr.Append(GetMethodName(request.Method));
    baseStr.Append(request.RelativeUrl);
    if (request.Method == HttpVerb.Post)
    {
      baseStr.Append(query);
    }

    baseStr.Append(request.GetRequestHeader("X-Version"));
    baseStr.Append(request.GetRequestHeader("X-Date"));
    baseStr.Append(request.GetRequestHeader("X-Platform"));

    using (HMAC algo = new HMACSHA1())
    {
      algo.Key = Encoding.ASCII.GetBytes(ClientConfig.Instance.MAC_KEY);
      byte[] signature = algo.ComputeHash(Encoding.ASCII.GetBytes(baseStr.ToString()));
      return HexEncoder.HexDigits(signature);
    }
  }

  /// <summary>
  /// Forms '/' + API_VERSION + Path, adding '?' and the query only for a GET with a non-empty
  /// query; with version v1, path /trainings/status and query a=1 the result is
  /// /v1/trainings/status?a=1.
  /// </summary>
  public static string ApiURL(HttpCommand command, string variables)
  {
    urlBuilder.Length = 0;
    urlBuilder.Append('/');
    urlBuilder.Append(ClientConfig.Instance.API_VERSION);
    urlBuilder.Append(command.Path);
    if (command.Method == HttpVerb.Get && variables != null && variables.Length > 0)
    {
      urlBuilder.Append('?');
      urlBuilder.Append(variables);
    }
    return urlBuilder.ToString();
  }
}
