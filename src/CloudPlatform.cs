/*
 * Builds HTTP POST requests to a cloud experiment platform and returns each raw response body as a
 * string. One SendRequest overload posts a UTF-8 JSON body. The other sends no body and instead
 * appends the dictionary as a query string built by DictionaryToString. StartExperiment and
 * ExpStep fill fixed and caller-given fields into a dictionary and send it through the
 * query-string overload.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Cysharp.Threading.Tasks;
using DltFramework;
using UnityEngine;
using UnityEngine.Networking;

public class CloudPlatform
{
    private const string MediaType = "application/json";
    private const string CharSet = "utf-8";

    public static async UniTask<string> SendRequest(string url,string requestJsonData)
    {
        UnityWebRequest request = new UnityWebRequest();
        // Labels the request as JSON in UTF-8, which matches the encoding of the body on the next
        // line.
        request.SetRequestHeader("Content-Type", string.Format("{0};charset={1}", MediaType, CharSet));
        request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(requestJsonData));
        request.method = "POST";
        request.url = url;
        request.downloadHandler = new DownloadHandlerBuffer();
        await request.SendWebRequest();
        return request.downloadHandler.text;
    }

    public static async UniTask<string> SendRequest(string url,Dictionary<string, string> requestData)
    {
        UnityWebRequest request = new UnityWebRequest();
        request.SetRequestHeader("Content-Type", string.Format("{0};charset={1}", MediaType, CharSet));
        request.method = "POST";
        // Parameters travel only in the URL; no upload handler is set, so this POST has no body.
        request.url = url+ DictionaryToString(requestData);
        // Only the base URL is logged, not the query string.
        Debug.Log(url);
        request.downloadHandler = new DownloadHandlerBuffer();
        await request.SendWebRequest();
        return request.downloadHandler.text;
    }

    /// <summary>
    /// 开始实验
    /// </summary>
    public static async UniTask<string> StartExperiment(string experimentUrl,string itemID,string userId)
    {
        var requestDataList = new Dictionary<string, string>();
        requestDataList.Add("itemID",itemID);
        // subID is always sent as 0.
        requestDataList.Add("subID","0");
        requestDataList.Add("userAutoid",userId);
        requestDataList.Add("key","YOUR_PLATFORM_KEY");
        return await SendRequest(experimentUrl,requestDataList);
    }

    /// <summary>
    /// 实验结果
    /// </summary>
    /// <param name="stepNum">步骤编号</param>
    /// <param name="stepScore">小计分值</param>
    /// <param name="stepDesc">实验结果描述</param>
    /// <param name="totalScore">总分数</param>
    public static async UniTask<string> ExpStep(string expStepUrl,string recordId,string stepNum,string stepScore,string stepDesc,string totalScore)
    {
        var requestDataList = new Dictionary<string, string>();
        requestDataList.Add("recordid",recordId);
        requestDataList.Add("stepnum",stepNum);
        requestDataList.Add("stepscore",stepScore);
        requestDataList.Add("stepdesc",stepDesc);
        requestDataList.Add("totalScore",totalScore);
        // mode and type are the same for every step report; only the caller's fields vary.
        requestDataList.Add("mode","3");
        requestDataList.Add("type","study");
        return await SendRequest(expStepUrl,requestDataList);
    }
    
    private static string DictionaryToString(Dictionary<string, string> parameter)
    {
        string reqStr = string.Empty;
        foreach (var pairs in parameter)
        {
            // An empty result marks the first pair, which starts the query with ?; later pairs
            // start with &. For example {a:1, b:x y} becomes ?a=1&b=x%20y, and an empty dictionary
            // leaves the URL unchanged.
            if (reqStr == string.Empty)
            {
                reqStr = DataFrameComponent.String_BuilderString(reqStr, "?");
            }
            else
            {
                reqStr = DataFrameComponent.String_BuilderString(reqStr, "&");
            }

            reqStr = DataFrameComponent.String_BuilderString(reqStr, Uri.EscapeDataString(pairs.Key), "=", Uri.EscapeDataString(pairs.Value));
        }

        return reqStr;
    }
}
