using System;
using System.IO;
using System.Linq;
using GameServer;
using Newtonsoft.Json.Linq;
using Shared.PlayFab;
using StandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartShowsThePromptThenCreatesAndRegistersTheAccountAndReachesBase()
        {
            using var host = new HostRun();
            string output = host.Run("show", "click Canvas/TermsOfServicePrompt/Accept", "wait 3", "show", "quit");

            int accept = output.IndexOf("> click");
            Assert.Contains("TermsOfServicePrompt", output.Substring(0, accept));
            Assert.Contains("Account created: True", output);
            Assert.Contains("Possessions loaded: 500 coins, 500 metal, 50 diamonds", output);
            Assert.Contains("scene Base", output.Substring(output.LastIndexOf("> show")));
            Assert.Contains("IAP subsystem initialized", output);

            var server = new StandInServer(host.ServerState);
            Assert.Single(server.Players);
            var accounts = (JArray)JObject.Parse(File.ReadAllText(host.PlayFabState))["Accounts"];
            Assert.Equal(server.Players.Keys.Single(), (string)accounts.Single()["PlayFabId"]);
        }

        [Fact]
        public void LaterStartKeepsTheEulaSignsInToTheSameAccountAndLoadsPossessionsOnly()
        {
            using var host = new HostRun();
            host.Run("click Canvas/TermsOfServicePrompt/Accept", "wait 3", "quit");
            var before = new StandInServer(host.ServerState);
            before.Players.Values.Single().Coins = 1234;
            before.Save();

            string output = host.Run("wait 3", "show", "quit");

            Assert.DoesNotContain("TermsOfServicePrompt", output);
            Assert.Contains("Account created: False", output);
            Assert.Contains("Possessions loaded: 1234 coins", output);
            Assert.Contains("scene Base", output);
            Assert.Single(new StandInServer(host.ServerState).Players);
        }
    
        [Fact]
        public void ASignInErrorRaisesOnNetworkErrorAndTheGameStaysOnTheLoadingScreen()
        {
            using var host = new HostRun();
            Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", host.PlayerPrefs);
            Environment.SetEnvironmentVariable("PLAYFAB_STATE_PATH", host.PlayFabState);
            PlayerPrefs.SetInt("EulaAccepted", 1);
            PlayFabService.Unreachable = true;
            bool raised = false;
            PlayFabManager.OnNetworkError += () => raised = true;

            Host.Scenes.Register();
            Runtime.LoadSceneNow("LoadingScreen");
            Runtime.RunFor(3);

            Assert.True(raised);
            Assert.Equal("LoadingScreen", Runtime.ActiveScene);
            Assert.False(PlayFabManager.ReadyToPlay);
        }
    }
}
