using System;
using BrareLix.Controller;
using Xunit;
using TimeProvider = BrareLix.Core.TimeProvider;

namespace BrareLix.Tests
{
    public class TimeAndInitTests
    {
        [Fact]
        public void ServerTimeKeepsItsOffsetFromTheDeviceClock()
        {
            TimeProvider.SetServerTime(DateTime.UtcNow.AddHours(-30));

            Assert.InRange((DateTime.UtcNow - TimeProvider.GetServersNow()).TotalHours, 29.99, 30.01);
            Assert.Equal(TimeProvider.GetServersNow().Ticks / TimeProvider.TICKS_PER_DAY, TimeProvider.GetServerDay());
            TimeProvider.SetServerTime(DateTime.UtcNow);
        }

        [Fact]
        public void OnInitFiresOnceWhenInitialized()
        {
            var listener = new InitializationControllerListener();
            int calls = 0;
            listener.OnInit += l => { Assert.Same(listener, l); calls++; };

            listener.IsInitialized = true;
            listener.IsInitialized = true;
            Assert.Equal(1, calls);
        }
    }
}
