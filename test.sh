#!/bin/bash
# Builds, starts what ./run.sh starts, runs the tests, and stops what it started; exits non-zero
# when a test fails.
exec "$(dirname "$0")/run.sh" --test
