/*
 * Reads up to 1024 bytes of a UTF-16 request body, takes the integer after its first colon as an
 * id, finds that person in a fixed in-memory list, and binary-serializes them into the response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using _05_3WebRequestModel;

namespace _06WebRequestServer {
  public class Handler : IHttpHandler {
    public void ProcessRequest(HttpContext context) {
      byte[] buffer = new Byte[1024];
      int length = context.Request.InputStream.Read(buffer, 0, buffer.Length);
      string str = Encoding.Unicode.GetString(buffer, 0, length);
      // For the body "id:1", the split gives ["id","1"], so index 1 yields 1.
      int id = int.Parse(str.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[1]);
      //进行personlist集合的解析
      Person p = this.GetPersonList().First(p1 => p1.Id == id);
      //利用 binary序列化的方式进行，将对象序列化后进行发送
      var binaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
      binaryFormatter.Serialize(context.Response.OutputStream, p);
    }

    /// <summary>
    /// Reuse works because the handler keeps no per-request fields.
    /// </summary>
    public bool IsReusable {
      get { 
        return true; 
      }
    }

    #region 准备好Person集合的item
    private IEnumerable<Person> GetPersonList() {
      List<Person> list = new List<Person>() {
        new Person() { Id = 1, Name = "Tom", Age = 25 }
      };

      return list;
    }
    #endregion
  }
}
