/*
 * Handles login and experiment reporting for the scene. OnLogin posts the credentials as JSON and
 * keeps the parsed ResultData. StartExperiment needs that login to have filled result.userInfo.id,
 * and it stores the raw response as recordId, which ExpStep then sends with each step result. The
 * static instance refers to this component once StartComponent has run.
 */
using Cysharp.Threading.Tasks;
using DltFramework;
using UnityEngine;

[System.Serializable]
public class ResultData
{
    public string success;
    public string message;
    public int code;

    [System.Serializable]
    public class Result
    {
        public UserInfo userInfo;
        public string token;
    }
    
    public Result result;
}

[System.Serializable]
public class LoginData
{
    public string userName;
    public string password;
    public string name;
}

[System.Serializable]
public class UserInfo
{
    public string id;
    public string userName;
    public string realName;
    public string avatar;
    public string birthday;
    public string sex;
    public string email;
    public string phone;
    public string departName;
    public string workNo;
}

public class CloudPlatformSceneComponent: SceneComponent
{
    public string loginUrl;
    public ResultData resultData;

    public string experimentUrl;
    public string recordId;
    public string expStepUrl;
    public static CloudPlatformSceneComponent instance;
    public override void StartComponent()
    {
        instance = this;
    }

    [AddListenerEvent]
    public async UniTask<ResultData> OnLogin(string userName,string password)
    {
        // name is left unset, so only userName and password carry values.
        var jsonData = new LoginData()
        {
            userName = userName,
            password = password,
        };
        var result = await CloudPlatform.SendRequest(loginUrl, JsonUtil.ToJson(jsonData));
        // The parsed response replaces any earlier login result.
        this.resultData = JsonUtil.FromJson<ResultData>(result);
        return resultData;
    }

    public async UniTask StartExperiment()
    {
        Debug.Log(resultData.result.userInfo.id);
        // The item id 1854 is sent as it stands; recordId becomes the whole response text, not a
        // parsed field.
        var result = await CloudPlatform.StartExperiment(experimentUrl, "1854", resultData.result.userInfo.id);
        recordId = result;
        Debug.Log(recordId);
    }

    [AddListenerEvent]
    public async void ExpStep(string stepNum, string stepScore, string stepDesc, string totalScore)
    {
        var result = await CloudPlatform.ExpStep(expStepUrl,recordId,stepNum,stepScore,stepDesc,totalScore);
        Debug.Log(result);
    }

    public override void EndComponent()
    {
        
    }
}
