/*
 * Checks fixed results and input rules of the curve and helper classes: Nelson-Siegel zero and
 * forward rates at known parameters, rejection of a plain base configuration by the curve,
 * expansion and rejection of range text, and the allowed horizon and frequency values.
 */
using System;
using System.Collections.Generic;
using HullWhiteModel.Configuration;
using Xunit;

namespace HullWhiteModel.Tests
{
    public class EngineRulesTests
    {
        [Fact]
        public void NelsonSiegelGivesZeroAndForwardRatesAndRefusesAPlainConfiguration()
        {
            var curve = new NelsonSiegel();
            curve.SetConfiguration(new NelsonSiegelConfiguration(0.03, -0.01, 0.02, 2, 0.1, 0.01, 5, 1));

            // The third argument asks for agreement to 12 decimal places.
            Assert.Equal(0.031616617919085, curve.GetValue(4), 12);
            Assert.Equal(0.034060058497098, curve.GetFT(4), 12);
            // At maturity zero the zero rate is beta0 + beta1, here 0.03 - 0.01 = 0.02.
            Assert.Equal(0.02, curve.GetValue(0), 12);
            Assert.Throws<ArgumentException>(() => curve.SetConfiguration(new IConfiguration()));
        }

        [Fact]
        public void RangeParserExpandsRangesAndRefusesMalformedText()
        {
            var parser = new RangeParser();

            // "1-3" expands to 1, 2, 3, and the semicolon also separates items; the repeated 2
            // appears only once and the result comes out sorted.
            Assert.Equal(new List<int> { 1, 2, 3, 5 }, parser.ParseRange("1-3,5;2"));
            foreach (string text in new[] { "", "1,", ",1", "1-a" })
            {
                Assert.False(parser.TestTextFormat(text));
                Assert.Throws<ArgumentException>(() => parser.ParseRange(text));
            }
        }

        [Fact]
        public void ConfigurationRefusesHorizonAndFrequencyOutsideTheAllowedValues()
        {
            var config = new IConfiguration();
            // 1 and 100 are the accepted ends of the horizon, 0 and 101 fall just outside;
            // frequency 12 is accepted while 3 is refused.
            config.T = 1;
            config.T = 100;
            config.Frequency = 12;

            Assert.Throws<ArgumentOutOfRangeException>(() => config.T = 0);
            Assert.Throws<ArgumentOutOfRangeException>(() => config.T = 101);
            Assert.Throws<ArgumentOutOfRangeException>(() => config.Frequency = 3);
        }
    }
}
